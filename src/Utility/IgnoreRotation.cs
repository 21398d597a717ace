/*
 * Holds an object at the world rotation it had on Awake, undoing each frame any rotation inherited
 * from a parent or applied elsewhere, while position still follows normally.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.Utility
{
    public sealed class IgnoreRotation : MonoBehaviour
    {
        private Transform _transform;
        private Quaternion _originalRotation;
        
        [UsedImplicitly]
        private void Awake()
        {
            _transform = this.GetComponent<Transform>();
            _originalRotation = _transform.rotation;
        }

        [UsedImplicitly]
        private void Update()
        {
            _transform.rotation = _originalRotation;
        }
    }
}
