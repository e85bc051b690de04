/*
 * Schedules its own GameObject for destruction timeUntilDestroy seconds after waking.
 */
using UnityEngine;

public class DestroyAfterTime : MonoBehaviour
{
    public float timeUntilDestroy = 5f;

    void Awake()
    {
        Destroy(gameObject, timeUntilDestroy);
    }
}
