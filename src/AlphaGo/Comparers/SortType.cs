using System;
using System.Runtime.Serialization;

namespace Assets.Scripts.AlphaGo.Comparers
{
    /// <summary>
    /// Which of the solver's orderings a comparer serves.
    /// </summary>
    [Serializable]
    [DataContract]
    public enum SortType
    {
        [EnumMember] NumberAsc,
        [EnumMember] NumberDesc,
        [EnumMember] ButtonFirst,
        [EnumMember] ButtonRandom,
    }
}
