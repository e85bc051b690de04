/*
 * Tracks whether the mouse is the current input, using a shared per-frame update event: pointer
 * movement marks it active, and any listed controller button or non-zero combined axis marks it
 * inactive.
 */
using UnityEngine;

namespace Calnetra
{
    public static class Mouse
    {
        public static bool Active { get; set; } = true;

        private static Vector3 mousePosition = Vector3.zero;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Initialise()
        {
            // Starts inactive before the first scene loads, overriding the property's initial
            // true.
            Active = false;
            Torvalia.UnityEvents.On_Update += UnityEvents_On_Update;
        }

        private static void UnityEvents_On_Update()
        {
            if (mousePosition != Input.mousePosition)
            {
                Active = true;
            }

            mousePosition = Input.mousePosition;

            // Checked after movement, so if both happen in one frame the mouse ends up inactive.
            if (Input.GetButtonDown("Back_1") || Input.GetButtonDown("Start_1") || Input.GetButtonDown("A_1") || Input.GetAxisRaw("XAxis_Combined") != 0 || Input.GetAxisRaw("YAxis_Combined") != 0)
            {
                Active = false;
            }
        }
    }
}
