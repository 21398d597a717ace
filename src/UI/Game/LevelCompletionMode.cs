/*
 * Byte enum that selects which completion case applies, with None as zero. Its members cover
 * replaying, unlocking a row or endless mode, the final level and three Endless variants.
 */
using System;
using System.Runtime.Serialization;

namespace Assets.Scripts.UI.Game
{
  [Serializable]
  public enum LevelCompletionMode : byte
  {
    [EnumMember]
    None = 0,

    [EnumMember]
    NeedToCompletePreviousLevel = 1,

    [EnumMember]
    UnlockedRow = 2,

    [EnumMember]
    Replay = 3,

    [EnumMember]
    Ordinary = 4,

    [EnumMember]
    UnlockedEndless = 5,

    [EnumMember]
    FinalLevel = 6,

    [EnumMember]
    EndlessFuture = 7,

    [EnumMember]
    EndlessRegret = 8,

    [EnumMember]
    EndlessFrustration = 9
  }
}
