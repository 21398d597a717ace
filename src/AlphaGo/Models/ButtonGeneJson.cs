/*
 * Describes one serialized gene and turns it into a comparer, choosing the comparer class from the
 * gene's name. Plain property comparers take Stronger and SortType; the three ordered comparers
 * take Order converted to their enum keys plus SortType; proxy comparers wrap the comparer built
 * from the nested Core gene.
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
    public sealed class ButtonGeneJson
    {
        /// <summary>
        /// Only the text before the first ':' selects the comparer, e.g. "TypeComparer:2" selects
        /// TypeComparer.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Read only by the non-ordered, non-proxy cases.
        /// </summary>
        [DataMember]
        public bool Stronger { get; set; }

        [DataMember]
        public SortType SortType { get; set; }

        /// <summary>
        /// Keys are turned into enum values through ToString and Enum.Parse, so they may hold
        /// member names such as "Up" or numeric text; read only by the three ordered cases.
        /// </summary>
        [DataMember]
        public Dictionary<object, int> Order { get; set; }

        /// <summary>
        /// Nested gene read only by the proxy cases; it may itself be a proxy, giving a recursive
        /// chain.
        /// </summary>
        [DataMember]
        public ButtonGeneJson Core { get; set; }

        public AbstractButtonComparer ToComparer()
        {
            // Split always returns at least one element, so index 0 exists for any non-null Name;
            // a null Name throws here.
            var name = Name.Split(':').ToList()[0];
            switch (name)
            {
                case "ButtonAndDirectionComparer":
                    // Enum.Parse throws ArgumentException for a key that names no member, and
                    // ToDictionary throws if two keys parse to the same value.
                    return new ButtonAndDirectionComparer(Order.ToDictionary(a => (ButtonAndDirection)Enum.Parse(typeof(ButtonAndDirection), a.Key.ToString()), a => a.Value), SortType);
                case "ButtonsInDirectionComparer":
                    return new ButtonsInDirectionComparer(Stronger, SortType);
                case "ButtonsPointingAtComparer":
                    return new ButtonsPointingAtComparer(Stronger, SortType);
                case "CountOfDirectionLeftComparer":
                    return new CountOfDirectionLeftComparer(Stronger, SortType);
                case "CountOfTypeLeftComparer":
                    return new CountOfTypeLeftComparer(Stronger, SortType);
                case "DirectionComparer":
                    // Same conversion as above, with Direction as the key type.
                    return new DirectionComparer(Order.ToDictionary(a => (Direction)Enum.Parse(typeof(Direction), a.Key.ToString()), a => a.Value), SortType);
                case "DisableCountComparer":
                    return new DisableCountComparer(Stronger, SortType);
                case "DraggableComparer":
                    return new DraggableComparer(Stronger, SortType);
                case "HasNeighborComparer":
                    return new HasNeighborComparer(Stronger, SortType);
                case "InteractableComparer":
                    return new InteractableComparer(Stronger, SortType);
                case "InteractableCountComparer":
                    return new InteractableCountComparer(Stronger, SortType);
                case "InteractableOfCountComparer":
                    return new InteractableOfCountComparer(Stronger, SortType);
                case "StrictNeighborCountComparer":
                    return new StrictNeighborCountComparer(Stronger, SortType);
                case "MustUseComparer":
                    return new MustUseComparer(Stronger, SortType);
                case "NeighborCountComparer":
                    return new NeighborCountComparer(Stronger, SortType);
                case "PreventedByFollowComparer":
                    return new PreventedByFollowComparer(Stronger, SortType);
                case "PreventedByNextComparer":
                    return new PreventedByNextComparer(Stronger, SortType);
                case "RemoveableComparer":
                    return new RemoveableComparer(Stronger, SortType);
                case "RemovedComparer":
                    return new RemovedComparer(Stronger, SortType);
                case "TappableComparer":
                    return new TappableComparer(Stronger, SortType);
                case "TypeComparer":
                    // Same conversion as above, with ButtonType as the key type.
                    return new TypeComparer(Order.ToDictionary(a => (ButtonType)Enum.Parse(typeof(ButtonType), a.Key.ToString()), a => a.Value), SortType);
                case "UseableComparer":
                    return new UseableComparer(Stronger, SortType);
                case "XCoordinateComparer":
                    return new XCoordinateComparer(Stronger, SortType);
                case "YCoordinateComparer":
                    return new YCoordinateComparer(Stronger, SortType);
                case "ButtonsInDirectionProxyComparer":
                    // The proxy gets only the comparer built from Core; this gene's own Stronger,
                    // SortType and Order are not passed, and a null Core throws.
                    return new ButtonsInDirectionProxyComparer(Core.ToComparer());
                case "ButtonsPointingAtProxyComparer":
                    return new ButtonsPointingAtProxyComparer(Core.ToComparer());
                case "InteractableOfProxyComparer":
                    return new InteractableOfProxyComparer(Core.ToComparer());
                case "InteractableProxyComparer":
                    return new InteractableProxyComparer(Core.ToComparer());
                case "NeighborOfProxyComparer":
                    return new NeighborOfProxyComparer(Core.ToComparer());
                case "NeighborProxyComparer":
                    return new NeighborProxyComparer(Core.ToComparer());
                case "StrictNeighborProxyComparer":
                    return new StrictNeighborProxyComparer(Core.ToComparer());
                case "StrictNeighborOfProxyComparer":
                    return new StrictNeighborOfProxyComparer(Core.ToComparer());
                // The message shows the full Name, suffix included, though only the prefix was
                // matched.
                default:
                    throw new NotImplementedException(string.Format("Cannot parse {0}.", Name));
            }
        }
    }
}
