/*
 * Chooses the next brick group prefab from weighted buckets and instantiates it. Buckets are
 * skipped while the current height is below their minimum, or when their prefabs filled the last
 * MaxSequential spawns. The rest are chosen with probability proportional to SpawnChance. Each
 * pick is pushed to the front of spawnHistory, and its bucket's chance is multiplied by
 * probabilityRetainedOnSpawn, which lowers repeats over time. These chances live on the asset, so
 * the changes persist on it. OnValidate rescales the chances in the editor so that they add up to
 * 1.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Calnetra
{
    [CreateAssetMenu(menuName = "Calnetra/Brick Group Spawn Settings")]
    public class BrickGroupSpawnSettings : ScriptableObject
    {
        [SerializeField, Range(0.01f, 1)] float probabilityRetainedOnSpawn;
        [SerializeField] BrickGroupGroup[] groups;
        /// <summary>
        /// Newest spawn first. The sequential check reads only its front entries.
        /// </summary>
        List<BrickGroup> spawnHistory = new List<BrickGroup>();

        public BrickGroup SpawnGroup(float currentHeight)
        {
            List<BrickGroupGroup> viableGroupList = new List<BrickGroupGroup>();
            float totalChance = 0;

            foreach (BrickGroupGroup group in groups)
            {
                if (currentHeight < group.MinimumHeightBeforeSpawn) continue;

                // Example with MaxSequential 2: a history of [A, A] where both are in this bucket
                // denies it. A history of [A, B] stops at B and allows it. A value of 0 never
                // denies.
                int maxSequential = group.MaxSequential;

                bool groupDenied = false;
                for (int i = 0; i < maxSequential; i++)
                {
                    if (spawnHistory.Count <= i) break;

                    if (group.BrickGroupPrefabs.Contains(spawnHistory[i]))
                    {
                        if (i == maxSequential - 1)
                        {
                            groupDenied = true;
                        }
                        else continue;
                    }
                    else break;
                }

                if (groupDenied) continue;

                viableGroupList.Add(group);
                totalChance += group.SpawnChance;
            }

            // Weighted pick: walking the cumulative sums, the first one above the roll wins; a roll
            // at the top (or every chance at 0) goes to the first one that reaches the total.
            float roll = UnityEngine.Random.Range(0, totalChance);
            float accumulatedProbability = 0;
            foreach (BrickGroupGroup group in viableGroupList)
            {
                accumulatedProbability += group.SpawnChance;
                if (accumulatedProbability > roll || accumulatedProbability >= totalChance)
                {
                    // Within the chosen bucket, each prefab has an equal chance.
                    BrickGroup reference = group.BrickGroupPrefabs[UnityEngine.Random.Range(0, group.BrickGroupPrefabs.Count)];
                    spawnHistory.Insert(0, reference);
                    // For example, a chance of 0.5 with 0.5 retained becomes 0.25 after this pick.
                    group.SpawnChance *= probabilityRetainedOnSpawn;
                    return Instantiate(reference);
                }
            }

            // Reached only when no bucket passed the height and sequence filters.
            throw new Exception("No brick group was selected! There is an error with the Brick Group Spawn Settings data that is being used.");
        }

        void OnValidate()
        {
            // Scales the chances to add up to 1; for example, 2, 1, 1 become 0.5, 0.25, 0.25. If
            // they add up to 0, each of n buckets gets 1/n.
            float total = 0;
            foreach (BrickGroupGroup group in groups)
            {
                total += group.SpawnChance;
            }

            if (total > 0)
            {
                foreach (BrickGroupGroup group in groups)
                {
                    group.SpawnChance /= total;
                }
            }
            else
            {
                foreach (BrickGroupGroup group in groups)
                {
                    group.SpawnChance = 1f / groups.Length;
                }
            }
        }

        [Serializable]
        class BrickGroupGroup
        {
            [SerializeField, Range(0, 1)] float spawnChance; public float SpawnChance { get { return spawnChance; } set { spawnChance = value; } }
            [SerializeField] float minimumHeightBeforeSpawn; public float MinimumHeightBeforeSpawn { get { return minimumHeightBeforeSpawn; } }
            [SerializeField] int maxSequential; public int MaxSequential { get { return maxSequential; } }
            [SerializeField] List<BrickGroup> brickGroupPrefabs;
            /// <summary>
            /// The read-only view is made on first access and reused afterwards.
            /// </summary>
            ReadOnlyCollection<BrickGroup> brickGroupPrefabsReadOnly; public ReadOnlyCollection<BrickGroup> BrickGroupPrefabs
            {
                get
                {
                    if (brickGroupPrefabsReadOnly == null) brickGroupPrefabsReadOnly = brickGroupPrefabs.AsReadOnly();
                    return brickGroupPrefabsReadOnly;
                }
            }
        }
    }
}
