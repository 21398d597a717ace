/*
 * Holds a serialized chromosome as a list of gene records and rebuilds it as live comparers,
 * grouped by the sort type each comparer reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Assets.Scripts.AlphaGo.Comparers;
using Assets.Scripts.AlphaGo.Comparers.Property;
using Assets.Scripts.AlphaGo.Comparers.Proxy;
using Assets.Scripts.Models;

namespace Assets.Scripts.AlphaGo.Models
{
    [Serializable]
    [DataContract]
    public sealed class ButtonChromosomeJson
    {
        [DataMember]
        public int GeneCount { get; set; }

        [DataMember]
        public List<ButtonGeneJson> Genes { get; set; }

        /// <summary>
        /// Converts each gene through ToComparer in list order, so within each sort type the
        /// comparers keep the order of Genes; a null Genes makes Select throw
        /// ArgumentNullException.
        /// </summary>
        public Dictionary<SortType, List<AbstractButtonComparer>> ToChromosome()
        {
            var comparers = Genes.Select(gene => gene.ToComparer()).ToList();
            var chromosome = new Dictionary<SortType, List<AbstractButtonComparer>>();
            foreach (var comparer in comparers)
            {
                var sortType = comparer.SortType;
                List<AbstractButtonComparer> comparersOfType;
                // A list is created on the first comparer of a sort type, so only sort types that
                // occur get a key.
                if (!chromosome.TryGetValue(sortType, out comparersOfType))
                {
                    comparersOfType = new List<AbstractButtonComparer>();
                    chromosome[sortType] = comparersOfType;
                }

                comparersOfType.Add(comparer);
            }

            return chromosome;
        }
    }
}
