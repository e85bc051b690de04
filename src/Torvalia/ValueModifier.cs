using System;
using System.Collections.Generic;

namespace Torvalia
{
	/// <summary>
	/// The ValueModifier class allows for chainable (ordered) alterations to values
	/// </summary>
	/// <typeparam name="T">The information type that the modifier methods require</typeparam>
	/// <typeparam name="U">The value type that can be modified</typeparam>
	public class ValueModifier<T, U>
	{
		/// <summary>
		/// Kept sorted by ascending queue, so lower queue values are applied first.
		/// </summary>
		readonly List<Entry> modificationEntries = new List<Entry>();

		/// <summary>
		/// Registers a function to the modifier
		/// </summary>
		/// <param name="queue">The queue load of the function, which determines its order of execution relative to other modifications</param>
		/// <param name="function">The function itself, taking info and value as arguments</param>
		/// <param name="duration">The duration of the modification</param>
		public void RegisterModification(int queue, Func<T, U, U> function, Hourglass duration)
		{
			modificationEntries.Add(new Entry(queue, function, duration));
			// Re-sorts on every registration to keep that order. List.Sort is unstable, so entries
			// with equal queue values have no guaranteed relative order.
			modificationEntries.Sort();
		}

		/// <summary>
		/// Calculates the result of the modifier queue
		/// </summary>
		/// <param name="info">The info parameter to apply to all function calls</param>
		/// <param name="value">The initial value</param>
		/// <returns>The result value</returns>
		public U CalculateResult(T info, U value)
		{
			// Expired entries are removed for good before applying, so a lapsed modification never
			// affects the result.
			modificationEntries.RemoveAll(x => x.Duration.Expired);
			// Each function receives the previous output: on 1, +2 then *3 gives 9, while *3 then
			// +2 gives 5.
			modificationEntries.ForEach(x => value = x.Func.Invoke(info, value));
			return value;
		}

		/// <summary>
		/// Holds an entry in the ValueModifier's queue. Read-only.
		/// </summary>
		public class Entry : IComparable<Entry>
		{
			int queue;
			Hourglass duration;
			Func<T, U, U> function;

			public Entry(int queue, Func<T, U, U> function, Hourglass duration)
			{
				this.function = function;
				this.queue = queue;
				this.duration = duration;
			}

			public Hourglass Duration { get { return duration; } }
			public Func<T, U, U> Func { get { return function; } }
		
			int IComparable<Entry>.CompareTo(Entry other)
			{
				// Subtraction orders entries by ascending queue.
				return this.queue - other.queue;
			}
		}
	}
}
