/*
 * Scores a button by how many remaining buttons it can interact with, for AbstractButtonComparer.
 * A null button scores -1, and a button that cannot be dragged scores 0 without scanning the
 * board. Otherwise each remaining button that passes CanInteractWith adds one.
 */
using System;
using System.Runtime.Serialization;
using Assets.Scripts.Game;
using JetBrains.Annotations;

namespace Assets.Scripts.AlphaGo.Comparers.Property
{
    [Serializable]
    [DataContract]
    public sealed class InteractableCountComparer :
        AbstractButtonComparer
    {
        public override string Name =>
            nameof(InteractableCountComparer);

        public InteractableCountComparer(
            bool stronger,
            SortType sortType
        )
            : base(stronger, sortType, CountInteractables)
        {
        }

        private static int CountInteractables(
            [CanBeNull] Button button
        )
        {
            if (button == null)
            {
                return -1;
            }

            if (!button.CanDrag)
            {
                return 0;
            }

            var count = 0;
            // If the button is still remaining it is part of the scan, so it adds one whenever
            // CanInteractWith accepts it.
            foreach (var remainingButton in button.GameBoard
                .RemainingButtonsEnumerable())
            {
                if (button.CanInteractWith(remainingButton))
                {
                    count++;
                }
            }

            return count;
        }
    }
}
