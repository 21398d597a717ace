namespace Assets.Scripts.AlephGenerator
{
    /// <summary>
    /// The shapes that PuzzleShapeGenerator can lay a puzzle's cells out in.
    /// </summary>
    public enum PuzzleLayout
    {
        Undefined = 0,
        Nonstandard,
        Perfect,
        Mirrored,
        Rectangular,
        Tight,
        Connected,
        Random,
        Snake,
        Disperse,
        Islands,
        Crossroads,
        Diagonals,
    }
}
