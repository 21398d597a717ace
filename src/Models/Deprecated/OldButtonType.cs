/*
 * Enumerates button kinds with the direction built into each name, as int values numbered 0 to 28
 * with Void as the zero member, a single Twice member and a Click member.
 */
using System;
using System.Runtime.Serialization;

namespace Assets.Scripts.Models.Deprecated
{
  [Serializable]
  [DataContract]
  public enum OldButtonType
  {
    [EnumMember]
    Void = 0,

    [EnumMember]
    DestroyButtonUp = 1,

    [EnumMember]
    DestroyButtonRight = 2,

    [EnumMember]
    DestroyButtonDown = 3,

    [EnumMember]
    DestroyButtonLeft = 4,

    /// <summary>
    /// From here the numbering differs from ButtonAndDirection: DisableButtonUp is 5 while
    /// DisableUp there is 6, so a value cannot be cast between the two enums unchanged.
    /// </summary>
    [EnumMember]
    DisableButtonUp = 5,

    [EnumMember]
    DisableButtonRight = 6,

    [EnumMember]
    DisableButtonDown = 7,

    [EnumMember]
    DisableButtonLeft = 8,

    [EnumMember]
    NextButtonUp = 9,

    [EnumMember]
    NextButtonRight = 10,

    [EnumMember]
    NextButtonDown = 11,

    [EnumMember]
    NextButtonLeft = 12,

    [EnumMember]
    FollowButtonUp = 13,

    [EnumMember]
    FollowButtonRight = 14,

    [EnumMember]
    FollowButtonDown = 15,

    [EnumMember]
    FollowButtonLeft = 16,

    // key
    [EnumMember]
    Key = 17,

    // half
    [EnumMember]
    Half = 18,

    // first
    [EnumMember]
    First = 19,

    // near nothing
    [EnumMember]
    NearNothing = 20,

    // empty
    [EnumMember]
    Empty = 21,

    // inside
    [EnumMember]
    Inside = 22,

    // erase
    [EnumMember]
    Erase = 23,

    /// <summary>
    /// After Last comes a single Twice member, where ButtonAndDirection has both Twice_First and
    /// Twice_Second.
    /// </summary>
    [EnumMember]
    Last = 24,

    // twice
    [EnumMember]
    Twice = 25,

    // click
    [EnumMember]
    Click = 26,

    // lock
    [EnumMember]
    Lock = 27,

    // swap
    [EnumMember]
    Swap = 28,
  }
}
