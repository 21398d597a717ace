/*
 * Serializable settings and page state for a horizontal pager. The swipe control reads the
 * thresholds and timing from it. CanSwipe decides, for each direction, whether a move from the
 * current ScreenIndex is allowed. It combines the rules for the edge pages with the directions
 * left after BlacklistedDirections is removed from the built-in Right and Left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Models;
using UnityEngine;

namespace Assets.Scripts.UI
{
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public sealed class SwipeConfig
    {
        public const int MaxScreens = 1000;
        public const int MinScreens = 1;

        [System.Runtime.Serialization.DataMember]
        public Direction[] BlacklistedDirections;
        [System.Runtime.Serialization.DataMember]
        [Range(0f, 10f)] public float InDragSpeedMultiplier = 1f;
        /// <summary>
        /// Average x movement per buffered pointer sample that counts as a swipe when the distance
        /// trigger is not met.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public float VelocityTrigger = 15f;
        /// <summary>
        /// Fraction of one page width the pointer must travel to count as a swipe; 0.35 of a
        /// 300-unit page is 105.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [Range(0f, 1f)] public float DistancePercentTrigger = 0.35f;
        [System.Runtime.Serialization.DataMember]
        public float TimeToCompleteSeconds = 0.6f;
        [System.Runtime.Serialization.DataMember]
        [Range(MinScreens, MaxScreens)] public int NumScreens = 3;
        /// <summary>
        /// Current zero-based page; a Left swipe raises it by one and a Right swipe lowers it,
        /// clamped to the page range.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int ScreenIndex;
        [System.Runtime.Serialization.DataMember]
        public int InitialScreen;

        [System.Runtime.Serialization.DataMember]
        private readonly List<Direction> _swipeableDirections;

        public SwipeConfig()
        {
            _swipeableDirections = new List<Direction>(4)
            {
                Direction.Right,
                Direction.Left
            };
        }
        
        /// <summary>
        /// Built fresh on each read. Except also drops duplicates, and a null blacklist removes
        /// nothing.
        /// </summary>
        public List<Direction> SwipeableDirections
        {
            get
            {
                var swipeable = _swipeableDirections;
                var blacklisted = BlacklistedDirections?.ToArray();
                var willSwipe = swipeable.Except(blacklisted ?? Enumerable.Empty<Direction>());
                return willSwipe.ToList();
            }
        }

        public bool CanSwipe(Direction direction)
        {
            // The edge pages decide the answer before the blacklist is checked, so page 0 only
            // allows Left and the last page only allows Right. With NumScreens 1, there is no page
            // to swipe to.
            if (ScreenIndex == 0)
            {
                return direction == Direction.Left && 1 < NumScreens;
            }

            if (ScreenIndex == (NumScreens - 1))
            {
                return direction == Direction.Right;
            }
            
            return SwipeableDirections.Contains(direction);
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
