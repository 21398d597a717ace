/*
 * Orders buttons through AbstractOrderedButtonComparer by a caller-given rank of the
 * ButtonAndDirection value taken from each button's State. The typed constructor boxes every key
 * to object and chains to the object-keyed constructor. That constructor passes the map, a
 * selector calling State.ButtonAndDirection(), and the sort type to the base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Assets.Scripts.AlphaGo.Models;
using Assets.Scripts.Game;
using Assets.Scripts.Models;
using JetBrains.Annotations;

namespace Assets.Scripts.AlphaGo.Comparers.Property
{
    [Serializable]
    [DataContract]
    public sealed class ButtonAndDirectionComparer : AbstractOrderedButtonComparer
    {
        public override string Name => nameof(ButtonAndDirectionComparer);

        /// <summary>
        /// ToDictionary builds a new map, so later edits to the caller's dictionary are not seen
        /// here.
        /// </summary>
        public ButtonAndDirectionComparer(
            [NotNull] Dictionary<ButtonAndDirection, int> order,
            SortType sortType
        )
            : this(
                order
                    .ToDictionary(
                        a => (object) a.Key,
                        a => a.Value
                    ),
                sortType
            )
        {
        }

        public ButtonAndDirectionComparer(
            [NotNull] Dictionary<object, int> order,
            SortType sortType
        )
            : base(
                order,
                button => button.State.ButtonAndDirection(),
                sortType
            )
        {
        }
    }
}
