/*
 * Chooses which input prompt the Animator shows each frame: 0 for mouse, 1 for keyboard axes, 2
 * for controller axes, checked in that order.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Calnetra
{
    public class InputPrompt : MonoBehaviour
    {
        [SerializeField]
        private Animator animator;

        private int type = 0;

        private void Update()
        {
            // When no device shows activity the previous type is kept, so the prompt does not
            // change while input is idle.
            if (Mouse.Active)
            {
                type = 0;
            }
            else if (Input.GetAxisRaw("XAxis_Keyboard") != 0.0f)
            {
                type = 1;
            }
            else if (Input.GetAxisRaw("YAxis_Keyboard") != 0.0f)
            {
                type = 1;
            }
            else if (Input.GetAxisRaw("XAxis_Controller") != 0.0f)
            {
                type = 2;
            }
            else if (Input.GetAxisRaw("YAxis_Controller") != 0.0f)
            {
                type = 2;
            }

            animator.SetInteger("Type", type);
        }
    }
}
