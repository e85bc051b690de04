/*
 * Each frame, scans every brick in GameManager.BrickGroups and gives a pooled warning marker to
 * each brick whose lowest point is below warningStartHeight. The marker is keyed by brick and
 * keeps being updated after that. A looping sound fades in while any marker exists and fades out
 * otherwise. When a brick is destroyed, its marker is sent -1, removed from the dictionary, and
 * deposited back to the pool through Invoker after an Hourglass of 2.
 */
using System.Collections.Generic;
using UnityEngine;
using Torvalia;

namespace Calnetra
{
    public class BrickWarningController : MonoBehaviour
    {
        [SerializeField] private BrickWarning warningPrefab;
        [SerializeField] private AudioSource warningSound;
        [SerializeField] private float warningSoundVolume;

        [SerializeField] private float warningStartHeight = -2.25f;

        private Dictionary<Brick, BrickWarning> warningInstances = new Dictionary<Brick, BrickWarning>();

        private void Awake()
        {
            warningSound.Play();
        }

        private void Update()
        {
            UpdateBrickDangerIndicators();

            float desiredVolume = 0;
            if (warningInstances.Count > 0) desiredVolume = warningSoundVolume;
            // Moves a quarter of the gap per second's worth of frames, so the volume changes
            // gradually rather than jumping.
            warningSound.volume = Mathf.Lerp(warningSound.volume, desiredVolume, Time.deltaTime * 4);
        }

        void UpdateBrickDangerIndicators()
        {
            // Length of the warning band: with the default start of -2.25, it is |-3.285 + 2.25| =
            // 1.035.
            float warningEnd = Mathf.Abs(-3.285f - warningStartHeight);

            for (int i = 0; i < GameManager.BrickGroups.Count; i++)
            {
                BrickGroup group = GameManager.BrickGroups[i];

                for (int j = 0; j < group.Bricks.Count; j++)
                {
                    Brick brick = group.Bricks[j];

                    if (brick == null) continue;

                    Vector3 brickLowestPoint = brick.GetLowestPoint();

                    bool brickHasWarning = warningInstances.ContainsKey(brick);

                    // A brick that already has a marker keeps it and stays updated, even after it
                    // rises back above the start height.
                    if(brickLowestPoint.y >= warningStartHeight && !brickHasWarning)
                    {
                        continue;
                    }

                    BrickWarning warning;
                    if (brickHasWarning)
                    {
                        warning = warningInstances[brick];
                    }
                    else
                    {
                        warning = ObjectPooler.Withdraw(warningPrefab.gameObject).GetComponent<BrickWarning>();
                        warningInstances.Add(brick, warning);
                    }

                    // Example: a lowest point at -2.7 gives 0.45 / 1.035 ≈ 0.43, which
                    // BrickWarning turns into a proximity of about 57.
                    warning.SetWarningValue(Mathf.Abs(brickLowestPoint.y - warningStartHeight) / warningEnd);

                    warning.transform.position = new Vector3(brick.transform.position.x, -3.25f, 0);
                }
            }

            using (var enumerator = warningInstances.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var pair = enumerator.Current;

                    // Destroyed bricks compare equal to null. Because the dictionary is changed
                    // inside the loop, the loop stops after one removal, so one stale marker is
                    // released per frame.
                    if (pair.Key == null)
                    {
                        pair.Value.SetWarningValue(-1);
                        Invoker.Invoke(new Hourglass(2, false), () =>
                        {
                            ObjectPooler.Deposit(pair.Value.gameObject);
                        });
                        warningInstances.Remove(pair.Key);
                        break;
                    }
                }
            }
        }
    }
}
