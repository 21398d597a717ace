/*
 * Base for comparers that rank a button by its position in a caller-supplied order table, and
 * keeps that table as a serialized member.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Assets.Scripts.AlphaGo.Models;
using Assets.Scripts.Extensions;
using Assets.Scripts.Game;
using Assets.Scripts.Models;
using Button = Assets.Scripts.Game.Button;

namespace Assets.Scripts.AlphaGo.Comparers
{
    [Serializable]
    [DataContract]
    public abstract class AbstractOrderedButtonComparer : AbstractButtonComparer
    {
        [DataMember]
        public Dictionary<object, int> Order;

        /// <summary>
        /// The base receives a rank of int.MaxValue for a null button, else the resolved property
        /// looked up in order with order.Count * 2 as fallback, e.g. 6 for three entries.
        /// </summary>
        protected AbstractOrderedButtonComparer(Dictionary<object, int> order, Func<Button, object> propertyResolver, SortType sortType)
            : base(true, sortType, button => null == button ? int.MaxValue : order.GetOrElse(propertyResolver(button), order.Count * 2))
        {
            Order = order;
        }
    }
}
