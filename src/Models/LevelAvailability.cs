/*
 * Byte-sized state a level can be in, with None as the zero default.
 */
using System;
using System.Runtime.Serialization;

namespace Assets.Scripts.Models
{
  [Serializable]
  [DataContract]
  public enum LevelAvailability : byte
  {
    [EnumMember]
    None = 0,

    [EnumMember]
    Available = 1,

    [EnumMember]
    Foreshadowed = 2,

    [EnumMember]
    Locked = 3,

    [EnumMember]
    Solved = 4
  }
}
