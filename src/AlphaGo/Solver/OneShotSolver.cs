/*
 * Scores a comparer setup by playing one greedy game without backtracking. Each turn takes the
 * first useable button in sorted order that can act and makes a single move with it. The result is
 * 0 for a win, Terminal when a comparer throws, and otherwise Unsatisfactory plus the number of
 * buttons still on the board, so lower is better.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Scripts.Game;
using Assets.Scripts.Models;
using Button = Assets.Scripts.Game.Button;
using Assets.Scripts.Extensions;

namespace Assets.Scripts.AlphaGo.Solver
{
    public sealed class OneShotSolver
    {
        /// <summary>
        /// A sort failure scores 150, worse than an unfinished game with up to 94 buttons left.
        /// </summary>
        public const int Terminal = 150;
        public const int Unsatisfactory = 55;

        public static int TrySolve(Level level, IComparer<Button> baseOuterComparer, IComparer<Button> baseDraggableComparer, Dictionary<ButtonType, IComparer<Button>> draggableComparers)
        {
            var gameBoard = new GameBoard(level);
            // At most MaxMovesToWin turns are played. The win check comes first in each turn, so a
            // win on the last move is caught by the check after the loop.
            for (int i = 0; i < level.MaxMovesToWin; i++)
            {
                if (gameBoard.Solved) return 0;

                var buttons = gameBoard.RemainingButtons();
                try
                {
                    buttons.Sort(baseOuterComparer);
                }
                catch
                {
                    return Terminal;
                }

                bool executed = false;
                for (int j = 0; j < buttons.Count; j++) // Attempt to execute.
                {
                    var actor = buttons[j];

                    if (!actor.Useable)
                        continue;

                    if (actor.CanDrag)
                    {
                        // Select the comparer following specific constraints
                        var comparer = draggableComparers.GetOrElse(actor.Type, baseDraggableComparer);

                        // Targets are sorted in a copy, so the outer order used by the j loop is
                        // not disturbed. FirstOrDefault then takes the best-ranked button this
                        // actor can interact with.
                        var innerButtons = new List<Button>(buttons);
                        try
                        {
                            innerButtons.Sort(comparer);
                        }
                        catch
                        {
                            return Terminal;
                        }

                        var bestPossibleButton = innerButtons.FirstOrDefault(
                            button =>
                            {
                                return actor.CanInteractWith(button);
                            });

                        if (bestPossibleButton != null)
                        {
                            var move = actor.InteractWith(bestPossibleButton);
                            gameBoard.MakeMove(move);
                            executed = true;
                            break;
                        }
                    }

                    // Reached when the actor cannot drag or found no target; a draggable actor
                    // that found a target never taps.
                    if (actor.CanTap)
                    {
                        var move = actor.Tap();
                        gameBoard.MakeMove(move);
                        executed = true;
                        break;
                    }
                }

                // No button could act. Example: 5 buttons left scores 55 + 5 = 60.
                if (!executed) // Wildly unsatisfactory
                {
                    return Unsatisfactory + buttons.Count;
                }
            }

            if (gameBoard.Solved)
                return 0;
            
            else
                return Unsatisfactory + gameBoard.RemainingButtonsEnumerable().Count();
        }
    }
}
