/*
 * Models one brick that counts the hits it takes, keeps its animator in step, and removes itself
 * when its hits run out. Damage is the entry point: it lowers hitsToDestroy, raises timesHit,
 * records explosion impacts with EventRecorder, and calls Break when the count reaches zero. Break
 * is guarded by the destroyed flag. It awards points, drops pickups, spawns the type-specific
 * prefabs from BrickData, and destroys the object. Despawn and PhaseOut hand the brick to the pool
 * instead, and a pool withdrawal resets timesHit and the type. Update calls GameManager.EndGame
 * once the collider's bottom edge drops below y = -3.285.
 */
using Aurora;
using Torvalia;
using System;
using System.Collections.ObjectModel;
using Aurora.Unity;
using UnityEngine;

namespace Calnetra
{
    public class Brick : MonoBehaviour, IEventReceiver<PoolWithdraw>
    {
        public enum BrickType
        {
            Normal = 0, Explosive = 1, MultiBall = 2
        }
        /// <summary>
        /// Setting the property also writes the animator's "Type" integer. Assigning the field
        /// directly, as the inspector does, leaves the animator unchanged until Awake.
        /// </summary>
        [SerializeField] private BrickType brickType; public BrickType CurrentBrickType { get { return brickType; } set { brickType = value; ApplyBrickTypeToAnimator(); } }
        [SerializeField] private Animator animator;
        [SerializeField] private BrickData brickData;

        /// <summary>
        /// Remaining hits. Damage breaks the brick on the call that brings this to 0.
        /// SetHitsToDestroy can overwrite it, for example from BrickGroup.Build or
        /// BrickHealthOverride.
        /// </summary>
        [SerializeField] private int hitsToDestroy = 1;
        /// <summary>
        /// Break awards timesHit times this value, so a brick hit 3 times gives 3 × 115 = 345
        /// points.
        /// </summary>
        [SerializeField] private int scorePerHitWhenDestroyed = 115;

        private bool destroyed;
        /// <summary>
        /// Set in Awake only if the animator controller declares an "HP" parameter. Every later HP
        /// write checks it first.
        /// </summary>
        private bool hpParameterExists;
        private int timesHit = 0;

        /// <summary>
        /// Taken from children in Awake and read every frame by Update, so a brick must have a
        /// Collider2D somewhere under it.
        /// </summary>
        private Collider2D collider;

        public void Despawn()
        {
            GameObjectPool.Deposit(gameObject);
        }

        /// <summary>
        /// Pools the brick first, then spawns the CreatedOnRemove prefab (if one is set) at the
        /// brick's position and rotation.
        /// </summary>
        public void PhaseOut()
        {
            Despawn();
            if (brickData.GeneralBrickData.CreatedOnRemove != null)
            {
                ObjectPooler.Withdraw(brickData.GeneralBrickData.CreatedOnRemove, transform.position, transform.rotation);
            }
        }

        public void Break(Explosion explosionSource = null)
        {
            // Explosions can reach a brick again in the frame it breaks, so the flag makes the
            // rest of Break run only once while it stays set.
            if (destroyed) return;
            else destroyed = true;

            GameManager.AddPoints(timesHit * scorePerHitWhenDestroyed, false, true);
            if(explosionSource)
            {
                // Only breaks caused by an explosion are recorded here. The event carries
                // Destroyed plus the brick's type flag, and is keyed by the explosion's instance
                // id.
                RecordedEvent.EventFlags eventFlags = RecordedEvent.EventFlags.Brick | RecordedEvent.EventFlags.Explosion | RecordedEvent.EventFlags.Destroyed;
                if(brickType == BrickType.Explosive) { eventFlags |= RecordedEvent.EventFlags.Explosive; }
                else if(brickType == BrickType.MultiBall) { eventFlags |= RecordedEvent.EventFlags.MultiBall; }
                EventRecorder.Instance.RecordEvent(eventFlags, Time.time, explosionSource.GetInstanceID());
            }

            // The integer Random.Range excludes its upper bound, so the drop count runs from 0 to
            // timesHit inclusive. For example, timesHit 2 gives 0, 1 or 2 drops.
            for(int i = UnityEngine.Random.Range(0, timesHit + 1); i > 0; i--)
            {
                Instantiate(brickData.GeneralBrickData.PointsDropPrefab, transform.position, Quaternion.identity);
            }

            BrickData.TypeSpecificData typeSpecificData = brickData.GetBrickTypeSpecificData(brickType);

            ReadOnlyCollection<GameObject> toCreateOnDestruction = null;

            // A null source means the ball broke the brick, so the ball list is used. Any
            // explosion uses the explosive list.
            if (explosionSource == null) toCreateOnDestruction = typeSpecificData.CreatedOnBallDestruction;
            else toCreateOnDestruction = typeSpecificData.CreatedOnExplosiveDestruction;

            for (int i = 0; i < toCreateOnDestruction.Count; i++)
            {
                Instantiate(toCreateOnDestruction[i], transform.position, transform.rotation);
            }

            Destroy(gameObject);
        }

        public bool Damage(Explosion explosionSource = null)
        {
            // A brick broken this frame is still found by explosions until it is destroyed at
            // the end of the frame; it takes no more damage.
            if (destroyed) return false;

            // Example: starting at 2, the first call leaves 1 and returns false. The second call
            // reaches 0, calls Break and returns true.
            hitsToDestroy--;
            timesHit++;

            if (animator != null && hpParameterExists)
            {
                animator.SetInteger("HP", hitsToDestroy);
            }

            if (explosionSource != null)
            {
                // Explosion impacts are recorded with Impacted instead of Destroyed. BrickGroup
                // listens for Brick plus Impacted to recount its total health.
                RecordedEvent.EventFlags eventFlags = RecordedEvent.EventFlags.Brick | RecordedEvent.EventFlags.Explosion | RecordedEvent.EventFlags.Impacted;
                if (brickType == BrickType.Explosive) { eventFlags |= RecordedEvent.EventFlags.Explosive; }
                else if(brickType == BrickType.MultiBall) { eventFlags |= RecordedEvent.EventFlags.MultiBall; }
                EventRecorder.Instance.RecordEvent(eventFlags, Time.time, explosionSource.GetInstanceID());
            }

            if (hitsToDestroy == 0)
            {
                Break(explosionSource);
                return true;
            }

            return false;
        }

        private void Awake()
        {
            collider = GetComponentInChildren<Collider2D>();

            // The controller's parameters are scanned so that "HP" is written only when it exists.
            // The initial hit count is pushed right away.
            if (animator != null)
            {
                foreach (AnimatorControllerParameter param in animator.parameters)
                {
                    if (param.name == "HP")
                    {
                        hpParameterExists = true;
                        animator.SetInteger("HP", hitsToDestroy);
                        break;
                    }
                }
            }

            ApplyBrickTypeToAnimator();
        }

        private void ApplyBrickTypeToAnimator()
        {
            if(animator != null)
            {
                animator.SetInteger("Type", (int)brickType);
            }
        }

        public int GetHitsToDestroy()
        {
            return hitsToDestroy;
        }

        public void SetHitsToDestroy(int hits)
        {
            hitsToDestroy = hits;
            if (animator != null && hpParameterExists)
            {
                animator.SetInteger("HP", hitsToDestroy);
            }
        }

        private void Update()
        {
            // Bottom edge of the collider is the bounds center minus the extents.
            if ((collider.bounds.center - collider.bounds.extents).y < -3.285f)
            {
                GameManager.EndGame();
            }
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            // Only collisions with a Ball spawn the bounce prefab. Other colliders are ignored.
            Ball ball = collision.collider.GetComponent<Ball>();

            if (ball != null && brickData.GeneralBrickData.CreatedOnBounce != null)
            {
                Instantiate(brickData.GeneralBrickData.CreatedOnBounce, transform.position, Quaternion.identity);
            }
        }

        /// <summary>
        /// Unlike Awake, this reads only colliders on this object, not its children. The result has
        /// the center x and the bottom y of the lowest one. Starting at infinite y lets the first
        /// collider always win.
        /// </summary>
        public Vector3 GetLowestPoint()
        {
            Vector3 lowest = Vector3.up * float.PositiveInfinity;
            Collider2D[] colliders = GetComponents<Collider2D>();

            foreach(Collider2D _collider in colliders)
            {
                Vector3 currentLowest = new Vector3(_collider.bounds.center.x, _collider.bounds.center.y - _collider.bounds.extents.y, 0);
                if(currentLowest.y < lowest.y)
                {
                    lowest = currentLowest;
                }
            }

            return lowest;
        }

        /// <summary>
        /// Runs when the pool hands this object out again. It clears the hit count and sets the
        /// type back to Normal through the property, which also updates the animator.
        /// </summary>
        void IEventReceiver<PoolWithdraw>.Triggered(PoolWithdraw data)
        {
            timesHit = 0;
            CurrentBrickType = BrickType.Normal;
        }
    }
}
