/*
 * Proxy that compares buttons through the remaining buttons whose CanInteractWith returns true for
 * the given button, so the core property is weighed over the buttons that can act on it. A null
 * button expands to nothing. The query is lazy and reruns on each expansion.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using Assets.Scripts.Game;

namespace Assets.Scripts.AlphaGo.Comparers.Proxy
{
  [Serializable]
  [DataContract]
  public sealed class InteractableOfProxyComparer : AbstractMultiInteractionProxy
  {
    public InteractableOfProxyComparer(IButtonComparer core) : base(
      core, button => button == null
                      ? Enumerable.Empty<Button>()
                      : button.GameBoard.RemainingButtonsEnumerable().Where(
                        remainingButton => remainingButton.CanInteractWith(button))) { }

    public override String      ProxyName => "InteractableOfProxyComparer" + PrefixedCoreName;

    public override IButtonComparer New(IButtonComparer other)
      => new InteractableOfProxyComparer(other);
  }
}
