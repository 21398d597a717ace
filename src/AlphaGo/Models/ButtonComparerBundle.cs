/*
 * Wraps one aggregated comparer per sort type and rejects a null map when constructed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Assets.Scripts.AlphaGo.Comparers;
using Assets.Scripts.Extensions;
using Newtonsoft.Json;

namespace Assets.Scripts.AlphaGo.Models
{
    [Serializable]
    [DataContract]
    public sealed class ButtonComparerBundle
    {
        [DataMember]
        public readonly Dictionary<SortType, AggregatedButtonComparer> ComparersBySortType;

        /// <summary>
        /// Newtonsoft uses this constructor when deserializing, so the null check below also
        /// applies to JSON input.
        /// </summary>
        [JsonConstructor]
        public ButtonComparerBundle(Dictionary<SortType, AggregatedButtonComparer> comparersBySortType)
        {
            if (null == comparersBySortType) throw new ArgumentNullException("comparersBySortType");
            ComparersBySortType = comparersBySortType.ToDictionary();
        }
    }
}
