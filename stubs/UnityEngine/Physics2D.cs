// Stand-in for UnityEngine's 2D physics: bodies integrate their velocity in fixed steps (in
// substeps, so fast bodies do not pass through thin colliders), a dynamic body is pushed out of
// what it hits, circle and axis-aligned box contacts with points and normals, Enter/Stay/Exit
// collision and trigger messages to both objects (the dynamic body's side first), ray, circle
// and overlap queries, layers by name, and the layer pairs that do not collide (the project's
// physics settings).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ForceMode2D { Force, Impulse }

	public struct LayerMask
	{
		internal static readonly string[] names = new[] { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" }.Concat(new string[26]).ToArray();
		public int value { get; set; }
		public static implicit operator int(LayerMask mask) => mask.value;
		public static implicit operator LayerMask(int value) => new LayerMask { value = value };
		public static int NameToLayer(string layerName) => System.Array.IndexOf(names, layerName);
		public static int GetMask(params string[] layerNames) =>
			layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | 1 << l);
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity { get; set; }
		public float mass { get; set; } = 1f;
		public float gravityScale { get; set; } = 1f;
		public bool isKinematic { get; set; }
		public bool simulated { get; set; } = true;
		public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
		/// <summary>
		/// Wrapped into [0, 360) here through eulerAngles, while Unity's Rigidbody2D.rotation keeps
		/// angles outside that range.
		/// </summary>
		public float rotation => transform.rotation.eulerAngles.z;

		/// <summary>
		/// Velocity changes at once here; Unity adds forces during the next physics step.
		/// </summary>
		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) =>
			velocity += force * ((mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime) / mass);
		/// <summary>
		/// Sets the transform at once; Unity applies MoveRotation during the next physics step.
		/// </summary>
		public void MoveRotation(float angle) => transform.rotation = Quaternion.Euler(0, 0, angle);
	}

	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
		internal Vector2 Center => transform.position;
		public abstract Bounds bounds { get; }
		// The point of this collider nearest to p, and whether p lies inside it.
		internal abstract Vector2 Closest(Vector2 p, out bool inside);
		// Where a ray first enters this collider grown by radius, or false.
		internal abstract bool Cast(Vector2 origin, Vector2 dir, float radius, out float distance, out Vector2 normal);
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = new Vector2(1, 1);
		/// <summary>
		/// The box stays axis-aligned whatever the transform's rotation, while Unity's
		/// BoxCollider2D turns with its object.
		/// </summary>
		internal Vector2 Extents => new Vector2(Mathf.Abs(size.x * transform.lossyScale.x) / 2, Mathf.Abs(size.y * transform.lossyScale.y) / 2);
		public override Bounds bounds => new Bounds(Center, new Vector3(Extents.x * 2, Extents.y * 2, 0));

		internal override Vector2 Closest(Vector2 p, out bool inside)
		{
			Vector2 c = Center, e = Extents, d = p - c;
			inside = Mathf.Abs(d.x) <= e.x && Mathf.Abs(d.y) <= e.y;
			if (!inside)
				return c + new Vector2(Mathf.Clamp(d.x, -e.x, e.x), Mathf.Clamp(d.y, -e.y, e.y));
			// Inside: the nearest face.
			return e.x - Mathf.Abs(d.x) < e.y - Mathf.Abs(d.y) ? new Vector2(c.x + Mathf.Sign(d.x) * e.x, p.y) : new Vector2(p.x, c.y + Mathf.Sign(d.y) * e.y);
		}

		internal override bool Cast(Vector2 o, Vector2 d, float radius, out float distance, out Vector2 normal)
		{
			Vector2 c = Center, e = Extents + new Vector2(radius, radius);
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			normal = Vector2.zero;
			for (int axis = 0; axis < 2; axis++)
			{
				float oi = axis == 0 ? o.x - c.x : o.y - c.y, di = axis == 0 ? d.x : d.y, ei = axis == 0 ? e.x : e.y;
				if (Mathf.Abs(di) < 1e-9f)
				{
					if (Mathf.Abs(oi) > ei) { distance = 0; return false; }
					continue;
				}
				float t1 = (-ei - oi) / di, t2 = (ei - oi) / di;
				if (Mathf.Min(t1, t2) > near)
				{
					near = Mathf.Min(t1, t2);
					normal = axis == 0 ? new Vector2(-Mathf.Sign(di), 0) : new Vector2(0, -Mathf.Sign(di));
				}
				far = Mathf.Min(far, Mathf.Max(t1, t2));
			}
			distance = near;
			return near <= far && near >= 0;
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;
		internal float WorldRadius => radius * Mathf.Max(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y));
		public override Bounds bounds => new Bounds(Center, new Vector3(WorldRadius * 2, WorldRadius * 2, 0));

		internal override Vector2 Closest(Vector2 p, out bool inside)
		{
			Vector2 d = p - Center;
			inside = d.magnitude <= WorldRadius;
			return d.magnitude < 1e-9f ? Center + new Vector2(0, WorldRadius) : Center + d.normalized * WorldRadius;
		}

		internal override bool Cast(Vector2 o, Vector2 d, float extra, out float distance, out Vector2 normal)
		{
			Vector2 m = o - Center;
			float r = WorldRadius + extra, b = m.x * d.x + m.y * d.y, c = m.x * m.x + m.y * m.y - r * r, disc = b * b - c;
			distance = -b - Mathf.Sqrt(Mathf.Max(disc, 0));
			normal = (m + d * distance).normalized;
			return disc >= 0 && distance >= 0;
		}
	}

	public struct ContactPoint2D
	{
		public Vector2 point { get; internal set; }
		public Vector2 normal { get; internal set; }
		public Collider2D collider { get; internal set; }
		public Collider2D otherCollider { get; internal set; }
	}

	public class Collision2D
	{
		internal ContactPoint2D contact;
		public Collider2D collider => contact.collider;
		/// <summary>
		/// At most one contact is given here, even for an exit, while Unity can report several and
		/// gives none on exit.
		/// </summary>
		public int GetContacts(ContactPoint2D[] contacts)
		{
			if (contacts.Length == 0)
				return 0;
			contacts[0] = contact;
			return 1;
		}
	}

	public struct RaycastHit2D
	{
		public Vector2 point { get; internal set; }
		public Vector2 normal { get; internal set; }
		public Collider2D collider { get; internal set; }
	}

	public static class Physics2D
	{
		public const int DefaultRaycastLayers = ~(1 << 2);
		public static Vector2 gravity { get; set; } = new Vector2(0, -9.81f);
		public static bool queriesStartInColliders { get; set; } = true;
		public static bool queriesHitTriggers { get; set; } = true;
		const float ContactOffset = 0.01f;

		static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
		static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();

		/// <summary>Whether colliders on these two layers pass through each other, as the layer
		/// collision matrix of the physics settings says.</summary>
		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			foreach (var pair in new[] { (layer1, layer2), (layer2, layer1) })
				if (ignore)
					ignoredLayers.Add(pair);
				else
					ignoredLayers.Remove(pair);
		}

		static bool Ignored(Collider2D a, Collider2D b) => ignoredLayers.Contains((a.gameObject.layer, b.gameObject.layer));

		static bool Live(Collider2D c)
		{
			if (c == null || !c.isActiveAndEnabled)
				return false;
			Rigidbody2D body = c.attachedRigidbody;
			return body == null || body.simulated;
		}

		static List<Collider2D> Colliders() => Engine.AllComponents().OfType<Collider2D>().Where(Live).ToList();

		static bool Dynamic(Collider2D c) => c.attachedRigidbody is Rigidbody2D b && !b.isKinematic;

		// The contact between two colliders: a point on b's surface and the normal from b toward a,
		// with the depth a reaches into b (negative while apart).
		static bool Contact(Collider2D a, Collider2D b, out ContactPoint2D contact, out float depth)
		{
			contact = default;
			depth = float.NegativeInfinity;
			if (a is CircleCollider2D circle)
			{
				Vector2 p = circle.Center;
				Vector2 q = b.Closest(p, out bool inside);
				float gap = (p - q).magnitude;
				Vector2 n = gap < 1e-9f ? Vector2.up : (inside ? q - p : p - q) / gap;
				if (b is CircleCollider2D other && inside)
					n = (p - other.Center).magnitude < 1e-9f ? Vector2.up : (p - other.Center).normalized;
				depth = circle.WorldRadius + (inside ? gap : -gap);
				contact = new ContactPoint2D { point = q, normal = n, collider = b, otherCollider = a };
				return true;
			}
			if (b is CircleCollider2D && Contact(b, a, out ContactPoint2D reverse, out depth))
			{
				contact = new ContactPoint2D { point = reverse.point - reverse.normal * (((CircleCollider2D)b).WorldRadius - depth), normal = -reverse.normal, collider = b, otherCollider = a };
				return true;
			}
			Bounds ba = a.bounds, bb = b.bounds;
			float dx = Mathf.Min(ba.max.x - bb.min.x, bb.max.x - ba.min.x), dy = Mathf.Min(ba.max.y - bb.min.y, bb.max.y - ba.min.y);
			depth = Mathf.Min(dx, dy);
			Vector2 normal = dx < dy ? new Vector2(Mathf.Sign(ba.center.x - bb.center.x), 0) : new Vector2(0, Mathf.Sign(ba.center.y - bb.center.y));
			Vector2 point = new Vector2(Mathf.Clamp(ba.center.x, bb.min.x, bb.max.x), Mathf.Clamp(ba.center.y, bb.min.y, bb.max.y));
			contact = new ContactPoint2D { point = point, normal = normal, collider = b, otherCollider = a };
			return true;
		}

		static bool Interact(Collider2D a, Collider2D b)
		{
			Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
			if (ra == rb || ra == null && rb == null || Ignored(a, b))
				return false;
			return a.isTrigger || b.isTrigger || Dynamic(a) || Dynamic(b);
		}

		internal static void Step(float dt)
		{
			var colliders = Colliders();
			var hitThisStep = new HashSet<(Collider2D, Collider2D)>();
			var contacts = new Dictionary<(Collider2D, Collider2D), ContactPoint2D>();
			foreach (Rigidbody2D body in Engine.AllComponents().OfType<Rigidbody2D>().Where(b => b.gameObject.activeInHierarchy && b.simulated).ToList())
			{
				if (!body.isKinematic)
					body.velocity += gravity * (body.gravityScale * dt);
				int steps = Mathf.Min(20, Mathf.Max(1, (int)System.Math.Ceiling(body.velocity.magnitude * dt / 0.03f)));
				var own = body.GetComponentsInChildren<Collider2D>().Where(c => c.attachedRigidbody == body && Live(c) && !c.isTrigger).ToList();
				for (int s = 0; s < steps; s++)
				{
					body.position += body.velocity * (dt / steps);
					if (body.isKinematic)
						continue;
					foreach (Collider2D mine in own)
						foreach (Collider2D other in colliders)
							if (Solid(other, body, mine) && Contact(mine, other, out ContactPoint2D c, out float depth) && depth > 0)
							{
								Vector2 push = PushOut(body, mine, other, c.normal * depth, colliders);
								body.position += push;
								// Pushed out another way: the contact is where it now touches.
								if (!push.Equals(c.normal * depth))
									Contact(mine, other, out c, out _);
								// Only the velocity into the contact is removed, with no friction
								// or bounce, and the other body gets no push, as masses play no
								// part; Unity's solver shares momentum by mass and applies
								// friction.
								float into = body.velocity.x * c.normal.x + body.velocity.y * c.normal.y;
								if (into < 0)
									body.velocity -= c.normal * into;
								hitThisStep.Add((mine, other));
								contacts[(mine, other)] = c;
							}
				}
			}

			var now = new HashSet<(Collider2D, Collider2D)>();
			for (int i = 0; i < colliders.Count; i++)
				for (int j = i + 1; j < colliders.Count; j++)
				{
					// The side with a dynamic body comes first.
					Collider2D a = colliders[i], b = colliders[j];
					if (Dynamic(b) && !Dynamic(a))
						(a, b) = (b, a);
					if (!Interact(a, b))
						continue;
					bool trigger = a.isTrigger || b.isTrigger;
					bool hit = hitThisStep.Contains((a, b)) || hitThisStep.Contains((b, a));
					if (!hit && Contact(a, b, out ContactPoint2D c, out float depth) && depth >= (trigger ? 0 : -ContactOffset))
					{
						hit = true;
						contacts[(a, b)] = c;
					}
					if (!hit)
						continue;
					if (!contacts.ContainsKey((a, b)))
						contacts[(a, b)] = contacts.TryGetValue((b, a), out ContactPoint2D r)
							? new ContactPoint2D { point = r.point, normal = -r.normal, collider = b, otherCollider = a } : default;
					now.Add((a, b));
				}

			foreach (var pair in now)
			{
				bool trigger = pair.Item1.isTrigger || pair.Item2.isTrigger;
				string phase = touching.Contains(pair) || touching.Contains((pair.Item2, pair.Item1)) ? "Stay" : "Enter";
				Deliver(pair.Item1, pair.Item2, trigger, phase, contacts[pair]);
			}
			foreach (var pair in touching)
				if (!now.Contains(pair) && !now.Contains((pair.Item2, pair.Item1)))
					Deliver(pair.Item1, pair.Item2, pair.Item1.isTrigger || pair.Item2.isTrigger, "Exit", default);
			touching.Clear();
			touching.UnionWith(now);
		}

		static bool Solid(Collider2D other, Rigidbody2D body, Collider2D mine) =>
			!other.isTrigger && other.attachedRigidbody != body && !Ignored(mine, other);

		// How far a body is pushed out of another collider: along the contact's normal, unless that
		// buries a circle in a third collider; then the shortest way out along an axis that leaves
		// it clear of every collider, when there is one.
		static Vector2 PushOut(Rigidbody2D body, Collider2D mine, Collider2D other, Vector2 push, List<Collider2D> colliders)
		{
			if (!(mine is CircleCollider2D circle))
				return push;
			Vector2 start = body.position, from = circle.Center;
			float reach = (from - other.Center).magnitude + other.bounds.extents.magnitude + circle.WorldRadius + 1f;
			var ways = new List<Vector2> { push };
			foreach (Vector2 axis in new[] { new Vector2(0, 1), new Vector2(0, -1), new Vector2(-1, 0), new Vector2(1, 0) })
				if (other.Cast(from + axis * reach, -axis, circle.WorldRadius, out float entry, out _))
					ways.Add(axis * (reach - entry + 0.001f));
			foreach (Vector2 way in ways.Take(1).Concat(ways.Skip(1).OrderBy(w => w.magnitude)))
			{
				body.position = start + way;
				bool clear = colliders.All(x => x == other || !Solid(x, body, mine) || !Contact(mine, x, out _, out float depth) || depth <= 0);
				body.position = start;
				if (clear)
					return way;
			}
			return push;
		}

		static void Deliver(Collider2D a, Collider2D b, bool trigger, string phase, ContactPoint2D contact)
		{
			ContactPoint2D toA = contact, toB = new ContactPoint2D { point = contact.point, normal = -contact.normal, collider = a, otherCollider = b };
			foreach (var (self, other, c) in new[] { (a, b, toA), (b, a, toB) })
			{
				if (self == null || other == null || self.destroyed)
					continue;
				object arg = trigger ? (object)other : new Collision2D { contact = new ContactPoint2D { point = c.point, normal = c.normal, collider = other, otherCollider = self } };
				string message = (trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
				Engine.SendToObject(self.gameObject, message, arg);
				Rigidbody2D body = self.attachedRigidbody;
				if (body != null && body.gameObject != self.gameObject)
					Engine.SendToObject(body.gameObject, message, arg);
			}
		}

		static RaycastHit2D Cast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
		{
			Vector2 d = direction.normalized;
			RaycastHit2D best = default;
			float bestDistance = distance;
			foreach (Collider2D c in Colliders())
			{
				if ((layerMask & 1 << c.gameObject.layer) == 0 || c.isTrigger && !queriesHitTriggers)
					continue;
				c.Closest(origin, out bool inside);
				// Only a ray that starts inside is reported; a circle cast starting inside a
				// collider misses it here, since both Cast overrides need an entry ahead, while
				// Unity reports it at distance 0 when queriesStartInColliders is set.
				if (inside && radius == 0)
				{
					if (queriesStartInColliders && bestDistance >= 0)
					{
						best = new RaycastHit2D { point = origin, normal = -d, collider = c };
						bestDistance = 0;
					}
					continue;
				}
				if (c.Cast(origin, d, radius, out float at, out Vector2 normal) && at <= bestDistance)
				{
					bestDistance = at;
					best = new RaycastHit2D { point = origin + d * at - normal * radius, normal = normal, collider = c };
				}
			}
			return best;
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
			Cast(origin, 0, direction, distance, layerMask);
		public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
			Cast(origin, radius, direction, distance, layerMask);
		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) =>
			Colliders().Where(c => (layerMask & 1 << c.gameObject.layer) != 0 && (c.Closest(point, out bool inside) - point).magnitude <= radius | inside).ToArray();
	}
}
