/*
 * Small serializable value types, integer helpers and an inspector attribute used across Torvalia.
 */
using System;
using UnityEngine;

namespace Torvalia
{
	[Serializable]
	public struct Int2
	{
		public int x;
		public int y;

		public Int2(int x, int y)
		{
			this.x = x;
			this.y = y;
		}
	}

	/// <summary>
	/// Inside namespace Torvalia, an unqualified Math names this class rather than System.Math.
	/// </summary>
	public static class Math
	{
		public static int Clamp(int value, int min, int max)
		{
			// When min > max, min wins: Clamp(4, 5, 3) gives 5, since 4 < 5 is tested first.
			return value < min ? min : value > max ? max : value;
		}

		public static float Max(float a, float b)
		{
			// A NaN in a gives b, because the comparison is false: Max(NaN, 1) is 1, but Max(1,
			// NaN) is NaN.
			return a > b ? a : b;
		}
	}

	/// <summary>
	/// A position and a rotation.
	/// </summary>
	[Serializable]
	public struct Isometry
	{
		[SerializeField]
		private Vector3 position;
		[SerializeField]
		private Quaternion rotation;

		public Isometry(Vector3 position, Quaternion rotation)
		{
			this.position = position;
			this.rotation = rotation;
		}

		public Vector3 Position => position;
		public Quaternion Rotation => rotation;
	}

	/// <summary>
	/// Draws a labelled divider above a field in the inspector.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class DividerAttribute : PropertyAttribute
	{
		public DividerAttribute(string header, string subtitle)
		{
			Header = header;
			Subtitle = subtitle;
		}

		public string Header { get; }
		public string Subtitle { get; }
	}
}
