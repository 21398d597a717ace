/*
 * Proxy whose property resolver reads the core's property from a button's neighbor instead of from
 * the button itself. Compare is inherited unchanged and still goes to the core. The redirected
 * resolver is what outer proxies, such as the multi-interaction ones, pick up through
 * PropertyResolver.
 */
using System;
using System.Runtime.Serialization;

using Assets.Scripts.Game;
using Assets.Scripts.Models;
using Button = Assets.Scripts.Game.Button;

namespace Assets.Scripts.AlphaGo.Comparers.Proxy
{
  [Serializable]
  [DataContract]
  public sealed class NeighborProxyComparer : AbstractProxyComparer
  {
    public NeighborProxyComparer(IButtonComparer core) : base(
      core, delegate(Button button) {
        // A null button, or one without a neighbor, falls back to core.PropertyResolver(null), so
        // the core decides the value for a missing neighbor.
        return button != null
          ? button.GameBoard.TryGetNeighbor(button, out Button neighbor)
            ? core.PropertyResolver(neighbor)
            : core.PropertyResolver(null)
          : core.PropertyResolver(null);
      }) { }

    public override String      ProxyName => "NeighborProxyComparer" + PrefixedCoreName;

    public override IButtonComparer New(IButtonComparer other)
      => new NeighborProxyComparer(other);
  }
}
