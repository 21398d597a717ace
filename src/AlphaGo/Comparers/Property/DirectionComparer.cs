/*
 * Orders buttons through AbstractOrderedButtonComparer by a caller-given rank for each Direction,
 * using the button's Direction as the key. The Direction-keyed constructor boxes every key into a
 * new object-keyed dictionary. It then chains to the object-keyed constructor, which hands the
 * map, selector and sort type to the base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Assets.Scripts.Game;
using Assets.Scripts.Models;
using JetBrains.Annotations;

namespace Assets.Scripts.AlphaGo.Comparers.Property
{
    [Serializable]
    [DataContract]
    public sealed class DirectionComparer :
        AbstractOrderedButtonComparer
    {
        public override string Name => nameof(DirectionComparer);

        public DirectionComparer(
            [NotNull] Dictionary<Direction, int> order,
            SortType sortType
        )
            : this(
                order.ToDictionary(
                    a => (object) a.Key,
                    a => a.Value
                ),
                sortType
            )
        {
        }

        public DirectionComparer(
            [NotNull] Dictionary<object, int> order,
            SortType sortType
        )
            : base(
                order,
                button => button.Direction,
                sortType
            )
        {
        }
    }
}
