/*
 * Scores a button 1 if Interactable is true and 0 otherwise, for AbstractButtonComparer. A null
 * button scores 0 through the false fallback.
 */
using System;
using System.Runtime.Serialization;
using Assets.Scripts.Game;

namespace Assets.Scripts.AlphaGo.Comparers.Property
{
    [Serializable]
    [DataContract]
    public sealed class InteractableComparer : AbstractButtonComparer
    {
        public override string Name =>
            nameof(InteractableComparer);

        public InteractableComparer(bool stronger, SortType sortType)
            : base(
                stronger,
                sortType,
                button => Convert.ToInt32(button?.Interactable ?? false)
            )
        {
        }
    }
}
