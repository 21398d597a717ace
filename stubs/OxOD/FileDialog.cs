// Stand-in for OxOD's in-game file dialog. There is no screen here: an open dialog waits until the
// person at the example chooses a path (Choose) or cancels (Cancel).
using System;
using System.Collections;
using UnityEngine;

namespace OxOD
{
    public class FileDialog : MonoBehaviour
    {
        /// <summary>The chosen full path, or null once the dialog was cancelled.</summary>
        public string result;

        private bool _open;
        private bool _answered;
        private string _answer;

        public bool IsOpen => _open;

        public IEnumerator Open(string initialPath, string fileTypes) => Show("Open", fileTypes);

        public IEnumerator Save(string initialPath, string fileTypes) => Show("Save", fileTypes);

        private IEnumerator Show(string mode, string fileTypes)
        {
            result = null;
            _answered = false;
            _open = true;
            Console.WriteLine($"[file dialog] {mode} ({fileTypes}): choose PATH or cancel");
            try {
                while (!_answered) {
                    yield return null;
                }
                result = _answer;
            }
            finally {
                _open = false;
            }
        }

        /// <summary>Answers the open dialog with a path.</summary>
        public void Choose(string path)
        {
            _answer = path;
            _answered = true;
        }

        /// <summary>Closes the open dialog without a path.</summary>
        public void Cancel()
        {
            _answer = null;
            _answered = true;
        }
    }
}
