/*
 * Proxy that compares buttons through the remaining buttons whose strict neighbor, as reported by
 * the board's TryGetStrictNeighbor, is exactly the given button. The query is lazy, so it reruns
 * against the current board every time Compare expands a button.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using Assets.Scripts.Game;
using Assets.Scripts.Models;
using Button = Assets.Scripts.Game.Button;

namespace Assets.Scripts.AlphaGo.Comparers.Proxy
{
  [Serializable]
  [DataContract]
  public sealed class StrictNeighborOfProxyComparer : AbstractMultiInteractionProxy
  {
    public StrictNeighborOfProxyComparer(IButtonComparer core) : base(
      core, delegate(Button button) {
        return button == null
          ? Enumerable.Empty<Button>()
          : button.GameBoard.RemainingButtonsEnumerable().Select(remainingButton =>
              remainingButton.GameBoard.TryGetStrictNeighbor(remainingButton, out Button neighbor)
              && ReferenceEquals(neighbor, button)
                ? remainingButton
                : null)
            .Where(remainingButton => remainingButton != null);
      }) { }

    public override String      ProxyName => "StrictNeighborOfProxyComparer" + PrefixedCoreName;

    public override IButtonComparer New(IButtonComparer other)
      => new StrictNeighborOfProxyComparer(other);
  }
}
