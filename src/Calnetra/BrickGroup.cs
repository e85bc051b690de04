/*
 * Manages a prefab of child bricks as one unit: it measures them, centers them, may turn them
 * upside down, mirrors them and spreads health over them. The expected order is Awake, which
 * subscribes to EventRecorder, then Initialise, which builds the brick list, may rotate the group
 * 180 degrees, measures its height and recenters the children. Build comes last and needs the list
 * already made, either by Initialise or by BrickCount. It sets hit counts, adds mirrored copies
 * and refreshes the list. After that, every brick-impact event recomputes TotalBrickHealth.
 * Despawn, PhaseOut and OnDestroy release each remaining brick, then clear the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace Calnetra
{
    public class BrickGroup : MonoBehaviour
    {
        /// <summary>
        /// Both the Brick and Impacted bits must be set for an event to trigger a recount. Extra
        /// bits such as Explosion are allowed.
        /// </summary>
        private static RecordedEvent.EventFlags brickDamagedEvent = RecordedEvent.EventFlags.Brick | RecordedEvent.EventFlags.Impacted;

        [SerializeField] private bool mirrorAllBricks;
        [SerializeField] private float additionalTopSpacing;
        [SerializeField] private float additionalBottomSpacing;

        [SerializeField] private bool preceduralHealth;
        [SerializeField, Range(0, 1)] private float upsideDownChance;

        private List<Brick> controlledBricks;
        private float physicalHeight;
        /// <summary>
        /// Set when Initialise turns the group upside down. TopSpacing and BottomSpacing then swap
        /// their serialized values.
        /// </summary>
        private bool rotated = false;
        private int totalBrickHealth;
        public int TotalBrickHealth { get { return totalBrickHealth; } }

        public ReadOnlyCollection<Brick> Bricks { get; private set; }

        public float TopSpacing
        {
            get
            {
                if (!rotated) return additionalTopSpacing;
                return additionalBottomSpacing;
            }
        }

        public float BottomSpacing
        {
            get
            {
                if (!rotated) return additionalBottomSpacing;
                return additionalTopSpacing;
            }
        }

        public float PhysicalHeight { get { return physicalHeight; } }

        /// <summary>
        /// Any type other than Normal also sets the brick to a single hit.
        /// </summary>
        public void ChangeBrickType(int index, Brick.BrickType type)
        {
            controlledBricks[index].CurrentBrickType = type;
            
            if(type != Brick.BrickType.Normal)
            {
                controlledBricks[index].SetHitsToDestroy(1);
            }
        }

        public int BrickCount()
        {
            // Builds the list lazily so the count works before Initialise. Mirrored copies are
            // counted only after Build has refreshed the list.
            BuildBricksList();
            return controlledBricks.Count;
        }

        public void Awake()
        {
            Calnetra.EventRecorder.Instance.OnEventRecorded += OnEventRecorded;
        }

        public void Initialise()
        {
            BuildBricksList();

            // Random.value lies in [0, 1], so a chance of 0 never flips the group and a chance of
            // 1 always does.
            if(UnityEngine.Random.value < upsideDownChance)
            {
                transform.Rotate(0, 0, 180);
                rotated = true;
            }

            // The sentinels are replaced by the first collider's edges. With no bricks they would
            // give a height of -1000 - 1000 = -2000, which is why the height is forced to 0 below.
            float highestPoint = -1000;
            float lowestPoint = 1000;

            foreach (Brick brick in controlledBricks)
            {
                Collider2D[] colliders = brick.GetComponents<Collider2D>();

                foreach (Collider2D collider in colliders)
                {
                    // Edges are measured relative to the group's own y, so the result does not
                    // depend on where the group sits in the world.
                    float highestPointOfCurrentBrick = collider.bounds.center.y + collider.bounds.extents.y - transform.position.y;
                    float lowestPointOfCurrentBrick = collider.bounds.center.y - collider.bounds.extents.y - transform.position.y;

                    highestPoint = Mathf.Max(highestPoint, highestPointOfCurrentBrick);
                    lowestPoint = Mathf.Min(lowestPoint, lowestPointOfCurrentBrick);
                }
            }

            physicalHeight = highestPoint - lowestPoint;

            if (controlledBricks.Count <= 0) physicalHeight = 0;

            foreach(Transform childTrans in transform)
            {
                // Shifts every child by the midpoint so the bricks are vertically centered on the
                // group. For example, edges at 1.5 and -0.5 have a midpoint of 0.5, and after the
                // shift the edges sit at 1 and -1.
                childTrans.position -= Vector3.up * ((highestPoint + lowestPoint) * 0.5f);
            }
        }

        public void Build(float healthPerUnit)
        {
            int totalBricks = 0;
            // This first pass only counts slots. A brick with no collider crossing x = 0 counts
            // twice when mirroring is on, because it will get a mirrored copy.
            foreach(Brick brick in controlledBricks)
            {
                bool onCenter = false;

                Collider2D[] colliders = brick.GetComponents<Collider2D>();

                foreach (Collider2D collider in colliders)
                {
                    // A collider crosses x = 0 when its world center lies closer to 0 than its
                    // half width. Such a brick is not mirrored.
                    onCenter = Mathf.Abs(collider.bounds.center.x) - collider.bounds.extents.x < 0;
                    if (onCenter) break;
                }

                totalBricks += !onCenter && mirrorAllBricks ? 2 : 1;
            }

            // Health scales with the group's full height, spacing included. For example, 2 health
            // per unit over a height of 5 gives 10.
            float totalHeight = TopSpacing + BottomSpacing + PhysicalHeight;
            float totalHealth = healthPerUnit * totalHeight;
            foreach (Brick brick in controlledBricks)
            {
                bool onCenter = false;

                Collider2D[] colliders = brick.GetComponents<Collider2D>();

                foreach (Collider2D collider in colliders)
                {
                    onCenter = Mathf.Abs(collider.bounds.center.x) - collider.bounds.extents.x < 0;
                    if (onCenter) break;
                }

                if (preceduralHealth)
                {
                    // Worked example: 10 health over 4 slots gives 2.5. That is floored to 2 and
                    // raised to 3 with a 50% chance, then clamped to between 1 and 3. Subtracting
                    // what was used from both totals lets later bricks absorb the rounding.
                    float perBrickTotalHealth = totalHealth / totalBricks;
                    int perBrickHitsToDestroy = Mathf.FloorToInt(perBrickTotalHealth);

                    float remaining = perBrickTotalHealth - perBrickHitsToDestroy;
                    if (remaining > UnityEngine.Random.value)
                    {
                        perBrickHitsToDestroy++;
                    }

                    perBrickHitsToDestroy = Mathf.Clamp(perBrickHitsToDestroy, 1, 3);

                    totalHealth -= perBrickHitsToDestroy;
                    totalBricks--;
                    totalBrickHealth += perBrickHitsToDestroy;

                    // The mirrored copy shares this brick's hit count, so its slot and health are
                    // deducted here too.
                    if (!onCenter && mirrorAllBricks)
                    {
                        totalHealth -= perBrickHitsToDestroy;
                        totalBricks--;
                        totalBrickHealth += perBrickHitsToDestroy;
                    }

                    brick.SetHitsToDestroy(perBrickHitsToDestroy);
                }

                if (!onCenter && mirrorAllBricks)
                {
                    // The copy is reflected across world x = 0 with its z angle negated, and is
                    // parented to the group.
                    Vector3 mirroredLocalPos = brick.transform.position;
                    mirroredLocalPos.x = -mirroredLocalPos.x;

                    Vector3 mirroredLocalAngles = brick.transform.rotation.eulerAngles;
                    mirroredLocalAngles.z = -mirroredLocalAngles.z;
                    Quaternion mirroredRotation = Quaternion.Euler(mirroredLocalAngles);

                    Instantiate(brick, mirroredLocalPos, mirroredRotation, transform);
                }
            }

            // Refills the list so the mirrored copies are tracked as well. Bricks wraps this same
            // list, so it sees them too.
            GetComponentsInChildren<Brick>(controlledBricks);
        }

        private void OnEventRecorded(RecordedEvent newEvent)
        {
            if((newEvent.EventType & brickDamagedEvent) == brickDamagedEvent)
            {
                // Recounts from scratch. Destroyed bricks compare equal to null and are dropped,
                // and i-- keeps the next brick from being skipped after a removal.
                totalBrickHealth = 0;
                for(int i = 0; i < controlledBricks.Count; i++)
                {
                    if(controlledBricks[i] == null)
                    {
                        controlledBricks.RemoveAt(i--);
                        continue;
                    }

                    totalBrickHealth += controlledBricks[i].GetHitsToDestroy();
                }
            }
        }

        private void BuildBricksList()
        {
            // Runs only once. Later calls keep the same list and the same Bricks view.
            if (controlledBricks == null)
            {
                controlledBricks = new List<Brick>();
                GetComponentsInChildren<Brick>(controlledBricks);
                Bricks = controlledBricks.AsReadOnly();
            }
        }

        private void OnDestroy()
        {
            // Unsubscribes from the singleton's event before releasing the bricks, so no recount
            // can arrive for a destroyed group.
            Calnetra.EventRecorder.Instance.OnEventRecorded -= OnEventRecorded;
            for (int i = 0; i < controlledBricks.Count; i++)
            {
                if(controlledBricks[i] != null)
                {
                    controlledBricks[i].Despawn();
                }
            }
            controlledBricks.Clear();
        }

        public void Despawn()
        {
            // Each remaining brick is sent back to the pool individually before the group object
            // itself is destroyed.
            for (int i = 0; i < controlledBricks.Count; i++)
            {
                if (controlledBricks[i] != null)
                {
                    controlledBricks[i].Despawn();
                }
            }

            controlledBricks.Clear();

            Destroy(gameObject);
        }

        public void PhaseOut()
        {
            // Same as Despawn, except each brick also leaves its CreatedOnRemove object behind.
            for(int i = 0; i < controlledBricks.Count; i++)
            {
                if (controlledBricks[i] != null)
                {
                    controlledBricks[i].PhaseOut();
                }
            }

            controlledBricks.Clear();

            Destroy(gameObject);
        }

        /// <summary>
        /// Lowest point over every brick still alive, using each brick's GetLowestPoint. The y
        /// stays at positive infinity when none remain.
        /// </summary>
        public Vector3 CalculateLowestCurrentPoint()
        {
            Vector3 currentLowest = Vector3.up * float.PositiveInfinity;

            for(int i = 0; i < controlledBricks.Count; i++)
            {
                if(controlledBricks[i] == null)
                {
                    continue;
                }

                Vector3 currentBrickLowest = controlledBricks[i].GetLowestPoint();

                if(currentBrickLowest.y < currentLowest.y)
                {
                    currentLowest = currentBrickLowest;
                }
            }

            return currentLowest;
        }
    }
}
