/*
 * Byte enum that tracks whether level editor input is idle, swiping or choosing.
 */
using System.Runtime.Serialization;

namespace Assets.Scripts.UI.LevelEditor
{
  public enum LevelEditorInteractionMode : byte
  {
    [EnumMember]
    None = 0,

    [EnumMember]
    Swiping = 1,

    [EnumMember]
    Choosing = 2
  }
}
