/*
 * Orders buttons by a chain of comparers: each pair goes through Sorters in list order, and the
 * first non-zero result decides. The result is 0 only when every comparer ties or the list is
 * empty.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

using Newtonsoft.Json;

using Assets.Scripts.Game;
using Assets.Scripts.Core.Extension;
using Assets.Scripts.AlphaGo.Comparers;

namespace Assets.Scripts.AlphaGo.Models
{
    [Serializable]
    [DataContract]
    public class AggregatedButtonComparer : IComparer<Button>
    {
        [DataMember]
        public readonly List<AbstractButtonComparer> Sorters;

        [JsonConstructor]
        public AggregatedButtonComparer(List<AbstractButtonComparer> chromosome)
        {
            // Copies the list, so later changes to the caller's list do not alter the chain.
            Sorters = new List<AbstractButtonComparer>(chromosome);
        }

        public int Compare(Button lhs, Button rhs)
        {
            for (int i = 0; i < Sorters.Count; i++)
            {
                var result = Sorters[i].Compare(lhs, rhs);
                if (result != 0)
                    return result;
            }
            return 0;
        }

        public override string ToString() => this.ToJson();
    }
}
