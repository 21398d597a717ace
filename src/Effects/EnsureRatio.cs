/*
 * A Unity component that holds an X to Y integer ratio, 2 to 3 by default.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Effects
{
    [Serializable]
    public sealed class EnsureRatio : MonoBehaviour
    {
        public int XRatio = 2;
        public int YRatio = 3;

        public void Start()
        {
        }
    }
}
