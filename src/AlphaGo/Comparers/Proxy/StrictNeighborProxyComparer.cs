/*
 * Proxy whose property resolver reads the core's property from a button's strict neighbor instead
 * of from the button itself. Compare still goes to the core. Outer proxies that take
 * PropertyResolver see the redirected value.
 */
using System;
using System.Runtime.Serialization;

using Assets.Scripts.Game;

namespace Assets.Scripts.AlphaGo.Comparers.Proxy
{
  [Serializable]
  [DataContract]
  public sealed class StrictNeighborProxyComparer : AbstractProxyComparer
  {
    public StrictNeighborProxyComparer(IButtonComparer core) : base(
      core, delegate(Button button) {
        // A null button, or one without a strict neighbor, falls back to
        // core.PropertyResolver(null), so the core decides the value for a missing neighbor.
        return button != null
          ? button.GameBoard.TryGetStrictNeighbor(button, out Button neighbor)
            ? core.PropertyResolver(neighbor)
            : core.PropertyResolver(null)
          : core.PropertyResolver(null);
      }) { }

    public override String      ProxyName => "StrictNeighborProxyComparer" + PrefixedCoreName;

    public override IButtonComparer New(IButtonComparer other)
      => new StrictNeighborProxyComparer(other);
  }
}
