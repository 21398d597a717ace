/*
 * Orders buttons through AbstractOrderedButtonComparer by a caller-given rank for each ButtonType,
 * keyed by the button's Type. Its only constructor boxes the keys into a new object-keyed
 * dictionary right in the base call, so this class has no object-keyed overload.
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
    public sealed class TypeComparer :
        AbstractOrderedButtonComparer
    {
        public override string Name => nameof(TypeComparer);

        public TypeComparer(
            [NotNull] Dictionary<ButtonType, int> order,
            SortType sortType
        ) : base(
            order.ToDictionary(
                a => (object) a.Key,
                a => a.Value
            ),
            button => button.Type,
            sortType
        )
        {
        }
    }
}
