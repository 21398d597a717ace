/*
 * Byte enum separating the idle, vertical swiping, horizontal swiping and choosing states of level
 * select input.
 */
using System.Runtime.Serialization;

namespace Assets.Scripts.UI.LevelSelect
{
  public enum LevelSelectInteractionMode : byte
  {
    [EnumMember]
    None = 0,

    [EnumMember]
    VerticalSwiping = 1,

    [EnumMember]
    HorizontalSwiping = 2,

    [EnumMember]
    Choosing = 3
  }
}
