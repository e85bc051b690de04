/*
 * Each frame, enables the UI raycaster only while the mouse is the current input.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Calnetra
{
    public class MouseBlocker : MonoBehaviour
    {
        [SerializeField]
        private GraphicRaycaster raycaster;

        private void Update()
        {
            raycaster.enabled = Mouse.Active;
        }
    }
}
