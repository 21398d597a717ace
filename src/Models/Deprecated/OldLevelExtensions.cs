/*
 * Converts a legacy OldLevel into a dictionary of Buttons keyed by Location, skipping cells whose
 * legacy type yields no button.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Models.Deprecated
{
    public static class OldLevelExtensions
    {
        public static bool TryParseGameBoard(this OldLevel oldLevel, out Dictionary<Location, Button> gameBoard)
        {
            if (oldLevel == null || oldLevel.Button == null)
            {
                gameBoard = null;
                return false;
            }

            gameBoard = new Dictionary<Location, Button>();
            try
            {
                int iterator = 0;
                // Both loops count down while iterator reads the list forward. With 2 columns and
                // 3 rows, the first entry lands at (1,2) and the sixth at (0,0). Extra entries are
                // ignored, and zero sizes give an empty board and true.
                for (int x = oldLevel.NumCols - 1; 0 <= x; x--)
                {
                    for (int y = oldLevel.NumRows - 1; 0 <= y; y--)
                    {
                        Location location = new Location(x, y);
                        Button button;
                        if (OldButtonTypeExtensions.TryGetButton(oldLevel.Button[iterator++].Type, out button))
                        {
                            gameBoard.Add(location, button);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                return false;
            }

            return true;
        }
    }
}
