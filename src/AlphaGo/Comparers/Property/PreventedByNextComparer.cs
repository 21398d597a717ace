/*
 * Scores a button 1 if PreventedByNext is true and 0 otherwise, for AbstractButtonComparer. A null
 * button scores 0 through the false fallback.
 */
using System;
using System.Runtime.Serialization;
using Assets.Scripts.Game;

namespace Assets.Scripts.AlphaGo.Comparers.Property
{
    [Serializable]
    [DataContract]
    public sealed class PreventedByNextComparer :
        AbstractButtonComparer
    {
        public override string Name =>
            nameof(PreventedByNextComparer);

        public PreventedByNextComparer(bool stronger,
            SortType sortType)
            : base(
                stronger,
                sortType,
                button => Convert.ToInt32(
                    button?.PreventedByNext ?? false
                )
            )
        {
        }
    }
}
