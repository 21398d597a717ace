/*
 * Converts a local position to a grid cell whose centre sits at +0.5. E.g. x 3.5 maps to 3, while
 * x 3.0 maps to 2 because Math.Round rounds halves to even.
 */
using System;
using Assets.Scripts.Models;
using UnityEngine;

namespace Assets.Scripts.Extensions
{
    public static class TransformExtensions
    {
        public static Location Location(this Transform transform)
        {
            var x = (int) Math.Round(transform.localPosition.x - 0.5f);
            var y = (int) Math.Round(transform.localPosition.y - 0.5f);
            return new Location(x, y);
        }
    }
}
