/*
 * Proxy that compares buttons through the remaining directional buttons whose arrows point at
 * them. For a given button, it keeps the board's remaining buttons that have a direction and a
 * known location and that sit behind the target along their arrow's axis. The inherited Compare
 * then weighs these sets.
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
  public sealed class ButtonsPointingAtProxyComparer : AbstractMultiInteractionProxy
  {
    public ButtonsPointingAtProxyComparer(IButtonComparer core) : base(
      core, delegate(Button button) {
        Location         buttonLocation;
        // A null button, or one whose location cannot be found, yields an empty set.
        if (button     == null
            || !button.GameBoard.TryGetLocation(button, out buttonLocation))
          return Enumerable.Empty<Button>();
        return button.GameBoard.RemainingButtonsEnumerable().Where(remainingButton =>
          remainingButton.Direction != Direction.None).Where(remainingButton => {
          Location remainingButtonLocation;
          if (!remainingButton.GameBoard.TryGetLocation(
            remainingButton, out remainingButtonLocation))
            return false;
          // A Left arrow must sit at a greater X in the same row, and a Right arrow at a lesser X.
          // An Up arrow must sit at a lesser Y in the same column, and a Down arrow at a greater
          // Y. Distance is unlimited and buttons in between are not checked. A button never
          // matches itself because every case requires a strict coordinate difference.
          switch (remainingButton.Direction)
          {
            case Direction.Left:
              return buttonLocation.X < remainingButtonLocation.X
                     && buttonLocation.Y == remainingButtonLocation.Y;
            case Direction.Right:
              return remainingButtonLocation.X < buttonLocation.X
                     && buttonLocation.Y       == remainingButtonLocation.Y;
            case Direction.Up:
              return remainingButtonLocation.X == buttonLocation.X
                     && remainingButtonLocation.Y < buttonLocation.Y;
            case Direction.Down:
              return remainingButtonLocation.X == buttonLocation.X
                     && buttonLocation.Y       < remainingButtonLocation.Y;
            default: return false;
          }
        });
      }) { }

    public override String      ProxyName => "ButtonsPointingAtProxyComparer" + PrefixedCoreName;

    public override IButtonComparer New(IButtonComparer other)
      => new ButtonsPointingAtProxyComparer(other);
  }
}
