/*
 * Scores a button by how many other remaining buttons on its board share its Direction, and passes
 * that score to AbstractButtonComparer. A null button scores 0, the same as a button with no
 * matches, not the -1 several sibling comparers use.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Assets.Scripts.Game;

namespace Assets.Scripts.AlphaGo.Comparers.Property
{
    [Serializable]
    [DataContract]
    public sealed class CountOfDirectionLeftComparer :
        AbstractButtonComparer
    {
        public override string Name =>
            nameof(CountOfDirectionLeftComparer);

        public CountOfDirectionLeftComparer(
            bool stronger,
            SortType sortType
        )
            : base(
                stronger,
                sortType,
                button =>
                {
                    if (button == null)
                    {
                        return 0;
                    }

                    // Leaving out the button by reference stops it from counting itself while it
                    // is still remaining.
                    return button.GameBoard
                        .RemainingButtonsEnumerable()
                        .Where(remainingButton =>
                            remainingButton != button
                        )
                        .Where(remainingButton =>
                            remainingButton.Direction
                            == button.Direction
                        )
                        .Count();
                }
            )
        {
        }
    }
}
