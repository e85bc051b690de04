// Stand-in for UnityEngine.Transform and RectTransform: hierarchy, local and world position,
// rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable
	{
		Transform parentField;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

		internal void CopyLocal(Transform other)
		{
			localPosition = other.localPosition;
			localRotation = other.localRotation;
			localScale = other.localScale;
			if (this is RectTransform to && other is RectTransform from)
				to.sizeDelta = from.sizeDelta;
		}

		internal void TakeHierarchy(Transform other)
		{
			foreach (Transform child in other.children)
				child.parentField = this;
			children.AddRange(other.children);
			other.children.Clear();
			if (other.parentField != null)
			{
				List<Transform> siblings = other.parentField.children;
				siblings[siblings.IndexOf(other)] = this;
				parentField = other.parentField;
			}
		}

		internal IEnumerable<Transform> SelfAndDescendants()
		{
			yield return this;
			foreach (Transform child in children.ToArray())
				foreach (Transform t in child.SelfAndDescendants())
					yield return t;
		}

		public Transform parent { get => parentField; set => SetParent(value, true); }
		internal Transform root => parentField == null ? this : parentField.root;
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
		/// <summary>
		/// A root object gives 0 here, and SetAsLastSibling leaves it in place, unlike Unity, which
		/// orders root objects within the scene.
		/// </summary>
		public int GetSiblingIndex() => parentField == null ? 0 : parentField.children.IndexOf(this);
		public void SetAsLastSibling()
		{
			if (parentField == null)
				return;
			parentField.children.Remove(this);
			parentField.children.Add(this);
		}
		public bool IsChildOf(Transform other)
		{
			for (Transform t = this; t != null; t = t.parentField)
				if (t == other)
					return true;
			return false;
		}

		/// <summary>
		/// Only direct children are matched, by exact name, here; Unity's Find also takes a
		/// slash-separated path to deeper children.
		/// </summary>
		public Transform Find(string childName)
		{
			foreach (Transform child in children)
				if (child.name == childName)
					return child;
			return null;
		}

		public void SetParent(Transform newParent) => SetParent(newParent, true);
		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (newParent == parentField)
				return;
			Vector3 p = position, s = lossyScale;
			Quaternion r = rotation;
			parentField?.children.Remove(this);
			parentField = newParent;
			newParent?.children.Add(this);
			if (worldPositionStays)
			{
				position = p;
				rotation = r;
				Vector3 ps = newParent == null ? new Vector3(1, 1, 1) : newParent.lossyScale;
				localScale = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
			}
			Engine.Activate(gameObject);
		}
		internal void Detach()
		{
			parentField?.children.Remove(this);
			parentField = null;
		}

		static float Div(float a, float b) => b == 0 ? 0 : a / b;

		public Vector3 lossyScale
		{
			get
			{
				Vector3 ps = parentField == null ? new Vector3(1, 1, 1) : parentField.lossyScale;
				return new Vector3(ps.x * localScale.x, ps.y * localScale.y, ps.z * localScale.z);
			}
		}
		public Vector3 position
		{
			get => parentField == null ? localPosition : parentField.TransformPoint(localPosition);
			set => localPosition = parentField == null ? value : parentField.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => parentField == null ? localRotation : parentField.rotation * localRotation;
			set => localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 up => rotation * new Vector3(0, 1, 0);

		/// <summary>
		/// Scales by lossyScale and then rotates, so a parent's non-uniform scale is never applied
		/// after a child's rotation; Unity's full matrix gives a different point when a rotated
		/// child sits under such a parent.
		/// </summary>
		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale;
			return position + rotation * new Vector3(p.x * s.x, p.y * s.y, p.z * s.z);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale;
			Vector3 v = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
		}
		public Vector3 TransformDirection(Vector3 d) => rotation * d;

		public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
		{
			if (relativeTo == Space.Self)
				localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
			else
				rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}
		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self)
				localRotation = localRotation * q;
			else
				rotation = q * rotation;
		}
		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 anchoredPosition { get => new Vector2(localPosition.x, localPosition.y); set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
		public Vector3 anchoredPosition3D { get => localPosition; set => localPosition = value; }
		public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
	}
}
