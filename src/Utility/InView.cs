/*
 * Tracks whether the attached sprite renderer is seen by any camera, using Unity's visibility
 * callbacks; Visible is false until the first callback.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.Utility
{
    [RequireComponent(typeof(SpriteRenderer))]
    public sealed class InView : MonoBehaviour
    {
        public bool Visible { get; private set; }

        private void OnBecameVisible()
        {
            Visible = true;
        }

        private void OnBecameInvisible()
        {
            Visible = false;
        }
    }
}
