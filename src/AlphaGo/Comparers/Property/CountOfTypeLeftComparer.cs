/*
 * Scores a button by how many other remaining buttons on its board share its Type, and passes that
 * score to AbstractButtonComparer. A null button scores 0, which makes it indistinguishable from a
 * button with no matches.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Assets.Scripts.Game;

namespace Assets.Scripts.AlphaGo.Comparers.Property
{
    [Serializable]
    [DataContract]
    public sealed class CountOfTypeLeftComparer :
        AbstractButtonComparer
    {
        public override string Name =>
            nameof(CountOfTypeLeftComparer);

        public CountOfTypeLeftComparer(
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

                    // The reference check stops a still-remaining button from matching its own
                    // Type.
                    return button.GameBoard
                        .RemainingButtonsEnumerable()
                        .Where(remainingButton =>
                            remainingButton != button
                        )
                        .Where(remainingButton =>
                            remainingButton.Type == button.Type
                        )
                        .Count();
                }
            )
        {
        }
    }
}
