/*
 * Base for comparers that order Button objects by an integer read through a resolver, ascending
 * when Stronger is true and descending otherwise. Subclasses supply Name and the resolver. The
 * hash combines Name, Stronger and SortType, and ToString writes the comparer as JSON.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Assets.Scripts.Core.Extension;
using Assets.Scripts.Core.Helper;
using Assets.Scripts.Game;
using UnityEngine;

namespace Assets.Scripts.AlphaGo.Comparers
{
    [Serializable]
    [DataContract]
    public abstract class AbstractButtonComparer : IButtonComparer, IComparer<Button>, IEquatable<AbstractButtonComparer>
    {
        /// <summary>
        /// Cached hash where zero means not computed yet, so a combined hash of zero is recomputed
        /// on each call.
        /// </summary>
        [IgnoreDataMember] 
        private int _hash;

        [DataMember]
        public abstract string Name { get; }

        [DataMember]
        public bool Stronger { get; }

        [DataMember]
        public SortType SortType { get; }

        [IgnoreDataMember]
        public Func<Button, int> PropertyResolver { get; }

        public virtual IButtonComparer New(IButtonComparer other)
        {
            // The base returns the argument unchanged, and overrides may build something else.
            return other;
        }
        
        [Newtonsoft.Json.JsonConstructor]
        protected AbstractButtonComparer(
            bool stronger,
            SortType sortType ,
            Func<Button,int> propertyResolver)
        {
            SortType = sortType;
            Stronger = stronger;
            // A null resolver throws at construction time, so Compare never calls a null delegate.
            PropertyResolver = propertyResolver ?? throw new ArgumentNullException(nameof(propertyResolver));
        }

        public virtual int Compare(Button lhs, Button rhs)
        {
            if (lhs == rhs)
            {
                return 0;
            }
            
            // Null buttons sort after non-null ones.
            if (lhs == null)
            {
                return 1;
            }

            if (rhs == null)
            {
                return -1;
            }

            var lhsValue = PropertyResolver(lhs);
            var rhsValue = PropertyResolver(rhs);
            // Example: values 3 and 5 give -2 when Stronger, placing lhs first, and 2 otherwise.
            return Stronger ? lhsValue - rhsValue : rhsValue - lhsValue;
        }

        public override int GetHashCode()
        {
            if (_hash == 0)
            {
                _hash = Objects.HashCode(Name, Objects.ValueTypeHashCode(Stronger, SortType));
            }

            return _hash;
        }

        public override bool Equals(object other)
        {
            return Equals(other as AbstractButtonComparer);
        }

        public virtual bool Equals(AbstractButtonComparer other)
        {
            if (this == other)
            {
                return true;
            }

            if (other == null)
            {
                return false;
            }

            // Stronger takes part in this check only through the hash.
            return GetHashCode() == other.GetHashCode()
                   && SortType == other.SortType
                   && Name == other.Name;
        }

        public override string ToString()
        {
            return this.ToJson();
        }
    }
}
