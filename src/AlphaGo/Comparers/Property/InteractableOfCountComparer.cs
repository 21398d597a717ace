/*
 * Scores a button by how many remaining buttons can interact with it, the reverse of
 * InteractableCountComparer. Here each remaining button's CanInteractWith is called with the
 * scored button as the argument. A null button scores -1. There is no drag check, so every
 * remaining button is asked.
 */
using System;
using System.Runtime.Serialization;
using Assets.Scripts.Game;
using JetBrains.Annotations;

namespace Assets.Scripts.AlphaGo.Comparers.Property
{
    [Serializable]
    [DataContract]
    public sealed class InteractableOfCountComparer :
        AbstractButtonComparer
    {
        public InteractableOfCountComparer(
            bool stronger,
            SortType sortType
        )
            : base(stronger, sortType, CountInteractablesOf)
        {
        }

        public override string Name =>
            nameof(InteractableOfCountComparer);

        private static int CountInteractablesOf(
            [CanBeNull] Button button
        )
        {
            if (button == null)
            {
                return -1;
            }

            var count = 0;
            foreach (var remainingButton in button.GameBoard
                .RemainingButtonsEnumerable())
            {
                if (remainingButton.CanInteractWith(button))
                {
                    count++;
                }
            }

            return count;
        }
    }
}
