/*
 * Caps a duration at this frame's Time.deltaTime, e.g. 0.5 becomes about 0.016 at 60 fps.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Extensions
{
    public static class UnityExtensions
    {
        public static float ClampToDeltaTime(this float time)
        {
            return Math.Min(time, Time.deltaTime);
        }
    }
}
