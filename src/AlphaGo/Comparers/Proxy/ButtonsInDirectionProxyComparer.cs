/*
 * Proxy that compares buttons through the buttons lying on the line a button's arrow points along.
 * ButtonsInDirection reads the button's direction and board location and chooses an axis and a
 * step sign. It then steps cell by cell, collecting each button it finds, until the location
 * leaves the default level bounds. The inherited multi-interaction Compare then weighs these
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Assets.Scripts.Game;
using Assets.Scripts.Models;
using Button = Assets.Scripts.Game.Button;

namespace Assets.Scripts.AlphaGo.Comparers.Proxy
{
  [Serializable]
  [DataContract]
  public sealed class ButtonsInDirectionProxyComparer : AbstractMultiInteractionProxy
  {
    public override String ProxyName => "ButtonsInDirectionProxyComparer" + PrefixedCoreName;

    public override IButtonComparer New(IButtonComparer other)
      => new ButtonsInDirectionProxyComparer(other);

    public static IEnumerable<Button> ButtonsInDirection(Button button)
    {
      Direction   buttonDirection;
      Location    location;
      // A null button, a button without a direction, or a button not found on the board yields an
      // empty set.
      if (button             == null
        || (buttonDirection = button.Direction) == Direction.None
        || !button.GameBoard.TryGetLocation(button, out location))
        return Enumerable.Empty<Button>();
      CoordinateModifier coordinateModifier;
      Int32              modifier;
      // Left and Right step along X, and Up and Down step along Y.
      coordinateModifier = buttonDirection == Direction.Left || buttonDirection == Direction.Right
        ? (CoordinateModifier) XCoordinateModifier
        : YCoordinateModifier;
      switch (buttonDirection)
      {
        case Direction.Left:
        case Direction.Down:
          // Left and Down decrease the coordinate, while Up and Right increase it.
          modifier = -1;
          break;
        case Direction.Up:
        case Direction.Right:
          modifier = 1;
          break;
        default: return Enumerable.Empty<Button>();
      }
      Button               current;
      var                  buttonList = new List<Button>();
      // The step happens before the lookup, so the starting cell is never collected. The bounds
      // check comes after the lookup, so the first out-of-bounds cell is still looked up once. For
      // example, from X=1 pointing Left, the loop checks X=0, then X=-1, and stops if -1 is out of
      // bounds.
      do {
        coordinateModifier(ref location, modifier);
        if (button.GameBoard.TryGetButton(location, out current))
          buttonList.Add(current);
      }
      while (Level.InDefaultBounds(ref location));
      return buttonList;
    }

    private delegate void CoordinateModifier(ref Location location, Int32 modifier);

    public ButtonsInDirectionProxyComparer(IButtonComparer core)
      : base(core, ButtonsInDirection) { }

    private static void XCoordinateModifier(ref Location location, Int32 modifier)
      => location.X += modifier;

    private static void YCoordinateModifier(ref Location location, Int32 modifier)
      => location.Y += modifier;
  }
}
