/*
 * Maps a warning fraction onto the animator's "proximity" float: 0 gives 100 and 1 gives 0.
 */
using UnityEngine;

namespace Calnetra
{
    public class BrickWarning : MonoBehaviour
    {
        [SerializeField] private Animator animator;

        public void SetWarningValue(float warningFraction)
        {
            animator.SetFloat("proximity", (1f - warningFraction) * 100f);
        }
    }
}
