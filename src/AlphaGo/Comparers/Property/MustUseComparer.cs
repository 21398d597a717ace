/*
 * Scores a button 1 if MustUse is true and 0 otherwise, for AbstractButtonComparer, and a null
 * button scores 0.
 */
using System;
using System.Runtime.Serialization;
using Assets.Scripts.Game;

namespace Assets.Scripts.AlphaGo.Comparers.Property
{
    [Serializable]
    [DataContract]
    public sealed class MustUseComparer : AbstractButtonComparer
    {
        public override string Name =>
            nameof(MustUseComparer);

        public MustUseComparer(bool stronger, SortType sortType)
            : base(
                stronger,
                sortType,
                button => Convert.ToInt32(button?.MustUse ?? false)
            )
        {
        }
    }
}
