/*
 * Keeps one probability per button type, all starting at 0.5. Probabilities exposes them as a
 * lookup keyed by ButtonType, and Randomize can overwrite every one from a random source. The
 * lookup reads the fields at the moment it is accessed, so read it after calling Randomize to see
 * the new values.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Core.Random;
using Assets.Scripts.Models;
using UnityEngine;

namespace Assets.Scripts.UI.LevelEditor
{
    /// <summary>
    /// A simple class containing the probability of each button.
    /// This is mostly used for randomly generated levels.
    /// </summary>
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public sealed class ButtonProbabilities
    {
        /// <summary>
        /// Every field except SwapProabability starts from this constant; SwapProabability uses its
        /// own literal 0.5, so changing this constant does not change it.
        /// </summary>
        public const double DefaultProbability = 0.5;

        /// <summary>
        /// Header and Range only shape the Unity inspector; values assigned in code, including
        /// those from Randomize, are not clamped by them.
        /// </summary>
        [Header("Probabilities")]
        [Range(0f, 1f)] public double SolidProbability = DefaultProbability;

        [Range(0f, 1f)] public double EmptyProbability = DefaultProbability;

        [Range(0f, 1f)] public double HalfProbability = DefaultProbability;

        [Range(0f, 1f)] public double LockProbability = DefaultProbability;

        [Range(0f, 1f)] public double KeyProbability = DefaultProbability;

        [Range(0f, 1f)] public double FirstProbability = DefaultProbability;

        [Range(0f, 1f)] public double LastProbability = DefaultProbability;

        [Range(0f, 1f)] public double SwapProabability = 0.5;

        [Range(0f, 1f)] public double InsideProbability = DefaultProbability;

        [Range(0f, 1f)] public double NearNothingProbability = DefaultProbability;

        [Range(0f, 1f)] public double TwiceProbability = DefaultProbability;

        [Range(0f, 1f)] public double NextProbability = DefaultProbability;

        [Range(0f, 1f)] public double FollowProbability = DefaultProbability;

        [Range(0f, 1f)] public double EraseProbability  = DefaultProbability;

        [Range(0f, 1f)] public double DisableProbability = DefaultProbability;

        [Range(0f, 1f)] public double DestroyProbability = DefaultProbability;

        /// <summary>
        /// A new dictionary is built on every access, so it is a snapshot and editing it does not
        /// write back to the fields. TwiceProbability is stored under the Twice_First key.
        /// </summary>
        public Dictionary<ButtonType, double> Probabilities => new Dictionary<ButtonType, double>
        {
            [ButtonType.Solid] = SolidProbability,
            [ButtonType.Empty] = EmptyProbability,
            [ButtonType.Half] = HalfProbability,
            [ButtonType.Lock] = LockProbability,
            [ButtonType.Key] = KeyProbability,
            [ButtonType.Last] = LastProbability,
            [ButtonType.First] = FirstProbability,
            [ButtonType.Swap] = SwapProabability,
            [ButtonType.Inside] = InsideProbability,
            [ButtonType.NearNothing] = NearNothingProbability,
            [ButtonType.Twice_First] = TwiceProbability,
            [ButtonType.Next] = NextProbability,
            [ButtonType.Follow] = FollowProbability,
            [ButtonType.Erase] = EraseProbability,
            [ButtonType.Disable] = DisableProbability,
            [ButtonType.Destroy] = DestroyProbability
        };

        public void Randomize(IRandom random = null)
        {
            // A null source falls back to the shared PcgRandom.Instance.
            if (random == null)
            {
                random = PcgRandom.Instance;
            }
            
            // Each field takes the next value of the sequence in this fixed order, so adding or
            // reordering lines changes which draw each field gets from the same source.
            SolidProbability = random.NextDouble();
            EmptyProbability = random.NextDouble();
            HalfProbability = random.NextDouble();
            LockProbability = random.NextDouble();
            KeyProbability = random.NextDouble();
            FirstProbability = random.NextDouble();
            LastProbability = random.NextDouble();
            SwapProabability = random.NextDouble();
            InsideProbability = random.NextDouble();
            NearNothingProbability = random.NextDouble();
            TwiceProbability = random.NextDouble();
            NextProbability = random.NextDouble();
            FollowProbability = random.NextDouble();
            EraseProbability  = random.NextDouble();
            DisableProbability = random.NextDouble();
            DestroyProbability = random.NextDouble();
        }
    }
}
