/*
 * Holds a winning move sequence and the search count reached when it was found. The list is copied
 * on construction, so later changes to the passed list do not reach it.
 */
using System.Collections.Generic;

using Assets.Scripts.Game;
using Assets.Scripts.Core.Extension;

namespace Assets.Scripts.AlphaGo.Solver
{
    public sealed class Solution
    {
        public readonly List<Move> Solutions;
        public readonly int Permutations;

        public Solution(List<Move> solutions, int permutations)
        {
            Solutions = new List<Move>(solutions);
            Permutations = permutations;
        }

        public override string ToString() => this.ToJson();
    }
}
