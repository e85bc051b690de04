// Stand-in for UnityEngine's 3D physics: Rigidbody integration in fixed steps, box and sphere
// colliders, trigger enter messages and Physics.Raycast.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
	}

	public class Rigidbody : Component
	{
		public float mass { get; set; } = 1f;
		public Vector3 velocity { get; set; }
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public float sleepThreshold { get; set; } = Physics.sleepThreshold;

		/// <summary>
		/// Velocity changes at once here, even on a kinematic body; Unity applies forces at the
		/// next physics step and ignores them on a kinematic body.
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			float dt = Time.fixedDeltaTime;
			if (mode == ForceMode.Force) velocity += force * (dt / mass);
			else if (mode == ForceMode.Acceleration) velocity += force * dt;
			else if (mode == ForceMode.Impulse) velocity += force * (1f / mass);
			else velocity += force;
		}
	}

	public class Collider : Component
	{
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
		internal virtual bool Raycast(Vector3 origin, Vector3 dir, out float distance) { distance = 0; return false; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = new Vector3(1, 1, 1);
		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.TransformPoint(center), new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z)));
			}
		}
		internal override bool Raycast(Vector3 o, Vector3 d, out float distance)
		{
			Bounds b = bounds;
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
				float min = i == 0 ? b.min.x : i == 1 ? b.min.y : b.min.z, max = i == 0 ? b.max.x : i == 1 ? b.max.y : b.max.z;
				if (Mathf.Abs(di) < 1e-8f)
				{
					if (oi < min || oi > max) { distance = 0; return false; }
					continue;
				}
				float t1 = (min - oi) / di, t2 = (max - oi) / di;
				near = Mathf.Max(near, Mathf.Min(t1, t2));
				far = Mathf.Min(far, Mathf.Max(t1, t2));
			}
			distance = Mathf.Max(near, 0);
			return near <= far && far >= 0;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		float WorldRadius => radius * Mathf.Max(Mathf.Abs(transform.lossyScale.x), Mathf.Max(Mathf.Abs(transform.lossyScale.y), Mathf.Abs(transform.lossyScale.z)));
		public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * (2 * WorldRadius));
		internal override bool Raycast(Vector3 o, Vector3 d, out float distance)
		{
			Vector3 c = transform.TransformPoint(center), m = o - c;
			float r = WorldRadius, b = m.x * d.x + m.y * d.y + m.z * d.z, cc = m.sqrMagnitude - r * r, disc = b * b - cc;
			distance = Mathf.Max(0, -b - Mathf.Sqrt(Mathf.Max(disc, 0)));
			return disc >= 0 && (cc <= 0 || b <= 0);
		}
	}

	public static class Physics
	{
		public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
		public static float sleepThreshold { get; set; } = 0.005f;
		static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		static bool Live(Component c) => c != null && c.gameObject.activeInHierarchy && !(c is Behaviour b && !b.enabled);

		/// <summary>
		/// Unlike Unity, solid colliders pass through each other here, overlap is tested on
		/// axis-aligned bounds even for spheres, and only OnTriggerEnter is sent, never Stay, Exit
		/// or collision messages.
		/// </summary>
		internal static void Step(float dt)
		{
			foreach (Rigidbody body in Engine.AllComponents().OfType<Rigidbody>().Where(Live))
			{
				if (body.isKinematic)
					continue;
				if (body.useGravity)
					body.velocity += gravity * dt;
				body.transform.position += body.velocity * dt;
			}
			var colliders = Engine.AllComponents().OfType<Collider>().Where(Live).ToList();
			var now = new HashSet<(Collider, Collider)>();
			foreach (Collider a in colliders)
				foreach (Collider b in colliders)
					if (a.GetInstanceID() < b.GetInstanceID() && (a.isTrigger || b.isTrigger) && Overlap(a.bounds, b.bounds)
						&& (a.attachedRigidbody != null || b.attachedRigidbody != null) && a.attachedRigidbody != b.attachedRigidbody)
					{
						now.Add((a, b));
						if (!touching.Contains((a, b)))
						{
							Engine.SendToObject(a.gameObject, "OnTriggerEnter", b);
							Engine.SendToObject(b.gameObject, "OnTriggerEnter", a);
						}
					}
			touching.Clear();
			touching.UnionWith(now);
		}

		/// <summary>
		/// Unlike Unity, this always skips triggers, its default mask includes the Ignore Raycast
		/// layer, and a collider around the origin counts as hit at distance 0.
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = ~0)
		{
			hitInfo = default;
			Vector3 d = direction.normalized;
			float best = maxDistance;
			bool found = false;
			foreach (Collider c in Engine.AllComponents().OfType<Collider>().Where(Live))
				if ((layerMask & (1 << c.gameObject.layer)) != 0 && !c.isTrigger && c.Raycast(origin, d, out float dist) && dist <= best)
				{
					best = dist;
					found = true;
					hitInfo = new RaycastHit { point = origin + d * dist, normal = Normal(c, origin + d * dist) };
				}
			return found;
		}

		static bool Overlap(Bounds a, Bounds b) =>
			a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y && a.min.z <= b.max.z && b.min.z <= a.max.z;

		static Vector3 Normal(Collider c, Vector3 p)
		{
			if (c is SphereCollider)
				return (p - c.bounds.center).normalized;
			Bounds b = c.bounds;
			Vector3 q = p - b.center, e = b.extents;
			float ax = Mathf.Abs(Mathf.Abs(q.x) - e.x), ay = Mathf.Abs(Mathf.Abs(q.y) - e.y), az = Mathf.Abs(Mathf.Abs(q.z) - e.z);
			if (ax <= ay && ax <= az) return new Vector3(Mathf.Sign(q.x), 0, 0);
			if (ay <= az) return new Vector3(0, Mathf.Sign(q.y), 0);
			return new Vector3(0, 0, Mathf.Sign(q.z));
		}
	}
}
