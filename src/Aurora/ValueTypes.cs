using System;
using System.ComponentModel;
using UnityEngine;

namespace Aurora
{
	/// <summary>
	/// A float range. Minimum is not forced to be at most Maximum.
	/// </summary>
	[Serializable]
	public struct FloatRange
	{
		[SerializeField]
		private float minimum;

		[SerializeField]
		private float maximum;

		public FloatRange(float min, float max)
		{
			minimum = min;
			maximum = max;
		}

		public float Minimum { get { return minimum; } }
		public float Maximum { get { return maximum; } }
	}

	[Serializable]
	public struct Float3Range
	{
		[SerializeField]
		private Float3 minimum;

		[SerializeField]
		private Float3 maximum;

		public Float3Range(Float3 min, Float3 max)
		{
			minimum = min;
			maximum = max;
		}

		public Float3 Minimum { get { return minimum; } }
		public Float3 Maximum { get { return maximum; } }
	}

	[Serializable]
	[TypeConverter(typeof(Aurora.Converters.Float3_Converter))]
	public struct Float3
	{
		public float x;
		public float y;
		public float z;

		public Float3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Float3 Uniform(float value)
		{
			return new Float3(value, value, value);
		}

		/// <summary>
		/// Clamps each component separately, as Math.Clamp would but without throwing when min > max.
		/// </summary>
		public static Float3 Clamp(Float3 value, Float3 min, Float3 max)
		{
			return new Float3(
				Math.Min(Math.Max(value.x, min.x), max.x),
				Math.Min(Math.Max(value.y, min.y), max.y),
				Math.Min(Math.Max(value.z, min.z), max.z));
		}

		public static explicit operator Float3(Vector3 value)
		{
			return new Float3(value.x, value.y, value.z);
		}

		public static explicit operator Vector3(Float3 value)
		{
			return new Vector3(value.x, value.y, value.z);
		}
	}

	[Serializable]
	[TypeConverter(typeof(Aurora.Converters.Double3_Converter))]
	public struct Double3
	{
		public double x;
		public double y;
		public double z;

		public Double3(double x, double y, double z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}

	[Serializable]
	public struct Bool3
	{
		public bool x;
		public bool y;
		public bool z;
	}

	/// <summary>
	/// Marker for the data passed to IEventReceiver&lt;T&gt;.
	/// </summary>
	public interface IEventData
	{
	}

	/// <summary>
	/// Sent to a pooled object's IEventReceiver&lt;PoolWithdraw&gt; components when it is withdrawn.
	/// </summary>
	public sealed class PoolWithdraw : IEventData
	{
	}

	// The 32-bit fixed-point types that the noise delegates in NoiseMethodTypesFixed32.cs take.
	public struct Fixed
	{
	}

	public struct Fixed3
	{
	}

	public struct NoiseSampleFixed
	{
	}
}
