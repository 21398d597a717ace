/*
 * Enumerates each button kind paired with a direction as one byte, so one field stores both.
 * Destroy, Disable, Next and Follow each get four members in Up, Right, Down, Left order. The
 * kinds from Key to Swap have no direction and get one member each, with Twice split into a first
 * and a second member.
 */
using System;
using System.Runtime.Serialization;

namespace Assets.Scripts.AlphaGo.Models
{
  /// <summary>
  /// Every value is explicit, so reordering members keeps the stored numbers, while editing a
  /// number changes what bytes already saved decode to.
  /// </summary>
  [Serializable]
  [DataContract]
  public enum ButtonAndDirection : byte
  {
    [EnumMember]
    None = 0,

    // destroy
    [EnumMember]
    DestroyUp = 1,

    [EnumMember]
    DestroyRight = 2,

    [EnumMember]
    DestroyDown = 3,

    [EnumMember]
    DestroyLeft = 4,

    // disable
    [EnumMember]
    DisableUp = 6,

    [EnumMember]
    DisableRight = 7,

    [EnumMember]
    DisableDown = 8,

    [EnumMember]
    DisableLeft = 9,

    // next
    [EnumMember]
    NextUp = 10,

    [EnumMember]
    NextRight = 11,

    [EnumMember]
    NextDown = 12,

    [EnumMember]
    NextLeft = 13,

    // follow
    [EnumMember]
    FollowUp = 14,

    [EnumMember]
    FollowRight = 15,

    [EnumMember]
    FollowDown = 16,

    [EnumMember]
    FollowLeft = 17,

    // key
    [EnumMember]
    Key = 18,

    // half
    [EnumMember]
    Half = 19,

    // first
    [EnumMember]
    First = 20,

    // near nothing
    [EnumMember]
    NearNothing = 21,

    // empty
    [EnumMember]
    Empty = 22,

    // inside
    [EnumMember]
    Inside = 23,

    // erase
    [EnumMember]
    Erase = 24,

    // last
    [EnumMember]
    Last = 25,

    // twice
    [EnumMember]
    Twice_First = 26,

    [EnumMember]
    Twice_Second = 27,

    // click
    [EnumMember]
    Solid = 28,

    // lock
    [EnumMember]
    Lock = 29,

    // swap
    [EnumMember]
    Swap = 30,

  }
}
