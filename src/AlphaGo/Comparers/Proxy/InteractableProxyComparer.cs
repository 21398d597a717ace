/*
 * Proxy that compares buttons through the remaining buttons each one can interact with, using the
 * button's own CanInteractWith as the filter. This is the reverse of InteractableOfProxyComparer.
 * A null button expands to nothing, and the inherited Compare weighs the resulting sets.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using Assets.Scripts.Game;

namespace Assets.Scripts.AlphaGo.Comparers.Proxy
{
  [Serializable]
  [DataContract]
  public sealed class InteractableProxyComparer : AbstractMultiInteractionProxy
  {
    public InteractableProxyComparer(IButtonComparer core) : base(core, button => button != null
        ? button.GameBoard.RemainingButtonsEnumerable().Where(button.CanInteractWith)
        : Enumerable.Empty<Button>()) { }

    public override String      ProxyName => "InteractableProxyComparer" + PrefixedCoreName;

    public override IButtonComparer New(IButtonComparer other)
      => new InteractableProxyComparer(other);
  }
}
