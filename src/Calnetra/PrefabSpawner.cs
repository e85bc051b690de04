/*
 * Picks one prefab by weighted chance when play starts, spawns it as a child, and destroys this
 * object once that child is gone. The class runs in edit mode, so OnValidate can rescale the
 * chances in the Inspector, but spawning happens only while playing. Update treats a missing
 * instance as the cue to destroy itself, including when no prefab was chosen.
 */
using UnityEngine;

namespace Calnetra
{
    [ExecuteInEditMode]
    public class PrefabSpawner : MonoBehaviour
    {
        [System.Serializable]
        class PrefabChance
        {
            [SerializeField] private GameObject prefab = null;
            [SerializeField, Range(0, 1)] private float chance = 1;

            public GameObject Prefab
            {
                get
                {
                    return prefab;
                }
            }

            public float Chance { get => chance; set => chance = value; }
        }

        [SerializeField] PrefabChance[] prefabOptions = null;
        GameObject currentInstance = null;
        GameObject chosenPrefab = null;

        void Awake()
        {
            if (Application.isPlaying)
            {
                ChoosePrefab();
                Create();
            }
        }

        private void ChoosePrefab()
        {
            if (prefabOptions != null && prefabOptions.Length > 0)
            {
                // A cumulative roll. With chances 0.2, 0.5 and 0.3 and a roll of 0.6, the tally
                // reaches 0.2, then 0.7, so the second prefab is picked. If the roll is never
                // below the tally, nothing is assigned.
                float chance = Random.Range(0.0f, 1.0f);
                float chanceTally = 0.0f;
                for (int i = 0; i < prefabOptions.Length; i++)
                {
                    chanceTally += prefabOptions[i].Chance;

                    if (chance < chanceTally)
                    {
                        chosenPrefab = prefabOptions[i].Prefab;
                        break;
                    }
                }
            }
            else
            {
                chosenPrefab = null;
            }
        }

        void OnDestroy()
        {
        }

        void OnValidate()
        {
            float chanceTotal = 0.0f;
            foreach (PrefabChance p in prefabOptions)
            {
                chanceTotal += p.Chance;
            }

            if (chanceTotal > 0)
            {
                foreach (PrefabChance p in prefabOptions)
                {
                    // Scales the chances so they sum to 1; e.g. weights 2 and 2 both become 0.5.
                    p.Chance /= chanceTotal;
                }
            }
            else
            {
                foreach (PrefabChance p in prefabOptions)
                {
                    // When all weights are zero, each option gets an equal share.
                    p.Chance = 1 / (float)prefabOptions.Length;
                }
            }
        }

        int GetDepth()
        {
            int depth = 0;
            Transform parent = transform;

            while (parent != null)
            {
                depth++;
                parent = parent.parent;
            }

            return depth;
        }

        void Update()
        {
            // Fires on the first play frame when nothing was spawned, or as soon as the spawned
            // child is destroyed.
            if (Application.isPlaying && currentInstance == null)
            {
                Destroy(gameObject);
            }
        }

        void Create()
        {
            if (chosenPrefab != null)
            {
                currentInstance = Instantiate(chosenPrefab);
                // SetParent keeps the world position by default, so the local values are then
                // reset to put the child exactly on the spawner at its scale.
                currentInstance.transform.SetParent(transform);
                currentInstance.transform.localPosition = Vector3.zero;
                currentInstance.transform.localRotation = Quaternion.identity;
                currentInstance.transform.localScale = Vector3.one;
            }
        }
    }
}
