/*
 * Flags enum that gives each direction its own bit, so directions combine with OR, for example Up
 * | Left = 2 | 8 = 10.
 */
using System;
using System.Runtime.Serialization;

namespace Assets.Scripts.Models
{
  [Serializable]
  [Flags]
  [DataContract]
  public enum Direction : byte
  {
    [EnumMember]
    None = 0,

    [EnumMember]
    Down = (1 << 0),

    [EnumMember]
    Up = (1 << 1),

    [EnumMember]
    Right = (1 << 2),

    [EnumMember]
    Left = (1 << 3),
  }

  public static class DirectionConstants
  {
    /// <summary>
    /// Equals the count of single-bit members, with None left out.
    /// </summary>
    public const int NumDirections = 4;
  }
}
