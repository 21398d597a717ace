/*
 * Lists button kinds without direction, numbered 1 to 17 after None, in the same order as the
 * kinds in ButtonAndDirection.
 */
using System;
using System.Runtime.Serialization;

namespace Assets.Scripts.Models
{
  [Serializable]
  [DataContract]
  public enum ButtonType : byte
  {
    [EnumMember]
    None = 0,

    /// <summary>
    /// Destroy through Follow are the kinds that ButtonAndDirection splits into four directional
    /// members each.
    /// </summary>
    [EnumMember]
    Destroy = 1,

    [EnumMember]
    Disable = 2,

    [EnumMember]
    Next = 3,

    [EnumMember]
    Follow = 4,

    [EnumMember]
    Key = 5,

    [EnumMember]
    Half = 6,

    [EnumMember]
    First = 7,

    [EnumMember]
    NearNothing = 8,

    [EnumMember]
    Empty = 9,

    [EnumMember]
    Inside = 10,

    [EnumMember]
    Erase = 11,

    [EnumMember]
    Last = 12,

    [EnumMember]
    Twice_First = 13,

    [EnumMember]
    Twice_Second = 14,

    [EnumMember]
    Solid = 15,

    [EnumMember]
    Lock = 16,

    [EnumMember]
    Swap = 17,
  }
}
