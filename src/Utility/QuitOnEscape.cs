/*
 * Quits the application on Escape, which on Android is also the back button.
 */
using UnityEngine;

namespace Assets.Scripts.Utility
{
    public sealed class QuitOnEscape : MonoBehaviour
    {
        private void LateUpdate()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Application.Quit();
            }
        }
    }
}
