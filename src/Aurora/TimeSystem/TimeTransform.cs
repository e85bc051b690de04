/*
 * Hierarchical clock node with a local time scale and local time. Its effective scale multiplies
 * the scales up the parent chain, and its effective time adds the times up the chain.
 * IncrementStep, called on a root with an unscaled delta, scales that delta by the node's
 * effective scale, adds it to local time, and passes the same unscaled delta to each child, which
 * applies its own combined scale. SetParent and AddChild keep parent and child links matched and
 * refuse cycles. OnChanged fires when the parent or local scale changes.
 */
using System.Collections.Generic;

namespace Aurora.TimeSystem
{
    public class TimeTransform
    {
        /// <summary>
        /// Assigning Parent directly changes only this link; SetParent also updates both nodes'
        /// children lists.
        /// </summary>
        private TimeTransform parent;

        private double localTimeScale;
        private double localTime;

        /// <summary>
        /// Direct children only, kept in step with each child's parent by SetParent and AddChild.
        /// </summary>
        private List<TimeTransform> children = new List<TimeTransform>();


        public TimeTransform( double initialDeltaTime = 0.0, double initialLocalTime = 0.0, double initialLocalTimeScale = 1.0 )
        {
            AssertPositive( initialDeltaTime    , nameof( initialDeltaTime )        );
            AssertPositive( initialLocalTime    , nameof( initialLocalTime )        );
            AssertPositive( initialLocalTimeScale, nameof( initialLocalTimeScale )  );

            LocalTimeScale   = initialLocalTimeScale;
            LocalTime   = initialLocalTime;
            DeltaTime   = initialDeltaTime;
        }

        /// <summary>
        /// Rejects values below zero; zero is accepted, so a scale of 0 makes a paused node.
        /// </summary>
        private void AssertPositive( double value, string variableName )
        {
            if ( value < 0.0 )
            {
                throw new System.ArgumentOutOfRangeException( $"{variableName} must be positive!" );
            }
        }

        public event System.Action OnChanged;
        public event System.Action OnIncrementStep;

        public TimeTransform Parent
        {
            get
            {
                return parent;
            }
            set
            {
                if ( value != parent )
                {
                    this.parent = value;
                    TriggerChangedEvent();
                }
            }
        }

        public double LocalTimeScale
        {
            get
            {
                return localTimeScale;
            }
            set
            {
                if ( this.localTimeScale != value )
                {
                    this.localTimeScale = value;
                    TriggerChangedEvent();
                }
            }
        }
        public double TimeScale
        {
            get
            {
                // Walks the whole chain on every read. Example: parent 2 and local 0.5 give 1.
                return Parent != null ? Parent.TimeScale * LocalTimeScale : LocalTimeScale;
            }
            set
            {
                // Stores the local scale that gives the requested effective scale under the
                // current parent; under a paused parent (scale 0) the value itself is stored.
                LocalTimeScale = Parent != null && Parent.TimeScale != 0.0 ? value / Parent.TimeScale : value;
            }
        }

        public double LocalTime
        {
            get
            {
                return localTime;
            }
            // Changing local time raises no event.
            private set
            {
                if ( localTime != value )
                {
                    localTime = value;
                }
            }
        }

        public double Time
        {
            get
            {
                return Parent != null ? Parent.Time + LocalTime : LocalTime;
            }
            set
            {
                // Example: parent Time 10 and a requested Time of 12 store LocalTime 2.
                LocalTime = Parent != null ? value - Parent.Time : value;
            }
        }

        public double DeltaTime { get; private set; }
        public int StepCount { get; private set; }

        /// <summary>
        /// Notifies this node and its direct children only; the loop does not recurse further.
        /// </summary>
        private void TriggerChangedEvent()
        {
            OnChanged?.Invoke();
            foreach ( TimeTransform child in children )
            {
                child.OnChanged?.Invoke();
            }
        }

        /// <summary>
        /// Returns true when the parent is unchanged, including null to null. Returns false when
        /// newParent is this node or has this node anywhere in its ancestor chain, since linking
        /// would form a cycle. Otherwise it detaches from the old parent, sets the link and
        /// registers with the new parent.
        /// </summary>
        public bool SetParent( TimeTransform newParent )
        {
            if ( this.Parent == newParent )
            {
                return true;
            }
            if ( newParent == this )
            {
                return false;
            }
            for ( TimeTransform parent = newParent; parent != null; parent = parent.Parent )
            {
                if ( parent == this )
                {
                    return false;
                }
            }

            if ( this.Parent != null )
            {
                this.Parent.RemoveChild( this );
            }

            this.Parent = newParent;

            if ( this.Parent != null )
            {
                this.Parent.AddChild( this );
            }

            return true;
        }

        public void RemoveChild( TimeTransform child )
        {
            children.Remove( child );
        }

        /// <summary>
        /// SetParent calls back into AddChild, so the second Contains check keeps the child from
        /// being added twice. Null, self or an ancestor (which SetParent refuses) returns false,
        /// and an existing child returns true.
        /// </summary>
        public bool AddChild( TimeTransform child )
        {
            if ( child == this )
            {
                return false;
            }
            if ( child == null )
            {
                return false;
            }
            if ( children.Contains( child ) )
            {
                return true;
            }
            if ( child.SetParent( this ) && !children.Contains( child ) )
            {
                this.children.Add( child );
            }

            return children.Contains( child );
        }

        public void IncrementStep( double realDeltaTime )
        {
            // Effective scale is read at this moment. Example: root 1, child local 0.5 and
            // grandchild local 2 with a delta of 0.02 give deltas of 0.02, 0.01 and 0.02.
            StepCount++;
            DeltaTime = realDeltaTime * this.TimeScale;
            // The setter subtracts the same Parent.Time that the getter adds, so this nets out to
            // LocalTime += DeltaTime.
            Time += DeltaTime;

            // Children step after this node, so they read its updated scale and time.
            for(int i = 0; i < children.Count; i++)
            {
                children[i].IncrementStep( realDeltaTime );
            }

            // Raised after the whole subtree has stepped, so handlers see children already
            // advanced.
            OnIncrementStep?.Invoke();
        }
    }
}
