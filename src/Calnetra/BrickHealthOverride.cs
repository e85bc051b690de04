/*
 * On Start, sets the first Brick found on this object or its children to a fixed hit count, which
 * OnValidate keeps at 1 or more.
 */
using UnityEngine;

namespace Calnetra
{
    public class BrickHealthOverride : MonoBehaviour
    {
        [SerializeField] private int healthOverride;

        private void OnValidate()
        {
            healthOverride = Mathf.Max(1, healthOverride);
        }

        private void Start()
        {
            Brick brick = GetComponentInChildren<Brick>();
            brick.SetHitsToDestroy(healthOverride);
        }
    }
}
