/*
 * Feeds the Animator a 2D control position each frame. When the mouse is active this is the mouse
 * mapped into a centred square; otherwise the value is smoothly pulled toward the selected UI
 * object's world position, or toward zero when nothing is selected.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Calnetra
{
    public class InputPositionShift : MonoBehaviour
    {
        [SerializeField]
        private Animator animator;

        private Vector2 value = new Vector2(0.0f, 0.0f);

        private void Update()
        {
            if (Mouse.Active)
            {
                Vector2 mouse = Input.mousePosition;
                // Removing half the width-height difference and dividing by height maps a centred
                // square to 0..1, and *6 then -3 gives -3..3; e.g. at 1920x1080 the centre
                // (960,540) becomes (0,0).
                mouse.x -= ((Screen.width - Screen.height) * 0.5f);
                mouse /= Screen.height;
                mouse *= 6.0f;
                mouse -= new Vector2(3.0f, 3.0f);

                value = mouse;
            }
            else
            {
                Vector2 toSet = Vector3.zero;
                if (EventSystem.current.currentSelectedGameObject)
                {
                    toSet = EventSystem.current.currentSelectedGameObject.transform.position;
                }

                value = Vector2.Lerp(value, toSet, Time.unscaledDeltaTime * 5.0f);
            }

            animator.SetFloat("ControlX", value.x);
            animator.SetFloat("ControlY", value.y);
        }
    }
}
