using System;
using System.Collections.Generic;

namespace Aurora
{
    /// <summary>
    /// A value that tells its listeners when it changes. Assigning the value it already holds
    /// raises nothing.
    /// </summary>
    public class TrackedValue<T>
    {
        public struct ChangeInfo
        {
            public ChangeInfo(T oldState, T newState)
            {
                OldState = oldState;
                NewState = newState;
            }

            public T OldState { get; }
            public T NewState { get; }
        }

        private T value;

        public TrackedValue(T initialValue)
        {
            value = initialValue;
        }

        public event Action<ChangeInfo> OnChanged;

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                    return;
                T oldValue = this.value;
                this.value = value;
                OnChanged?.Invoke(new ChangeInfo(oldValue, value));
            }
        }
    }

    /// <summary>
    /// A read-only view of a TrackedValue; listeners are added to the wrapped value itself, so any
    /// number of views may be made and dropped.
    /// </summary>
    public class ReadOnlyTrackedValue<T>
    {
        private readonly TrackedValue<T> trackedValue;

        public ReadOnlyTrackedValue(TrackedValue<T> trackedValue)
        {
            this.trackedValue = trackedValue;
        }

        public T Value => trackedValue.Value;

        public event Action<TrackedValue<T>.ChangeInfo> OnChanged
        {
            add => trackedValue.OnChanged += value;
            remove => trackedValue.OnChanged -= value;
        }
    }
}
