// Stand-in for the game engine's API (not the engine): colliders as axis-aligned world bounds, rays and spheres
// tested against them, rigidbodies moved by velocity and gravity, trigger and collision messages, the character
// controller and layer masks.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
	[Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }
	[Flags] public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }

	public struct LayerMask
	{
		int mask;

		public int value { get { return mask; } set { mask = value; } }
		public static implicit operator int(LayerMask m) { return m.mask; }
		public static implicit operator LayerMask(int v) { return new LayerMask { mask = v }; }
	}

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider == null ? null : collider.transform; } }
		public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
	}

	public class ControllerColliderHit
	{
		public CharacterController controller;
		public Collider collider;
		public Vector3 point, normal, moveDirection;
		public float moveLength;
		public GameObject gameObject { get { return collider.gameObject; } }
		public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
	}

	/// <summary>
	/// Only the other collider and a relative velocity are filled in; the engine's Collision also
	/// carries contact points, the impulse and the other object.
	/// </summary>
	public class Collision
	{
		public Collider collider;
		public Vector3 relativeVelocity;
	}

	public static class Physics
	{
		public const int AllLayers = -1, DefaultRaycastLayers = -5;
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		public static bool queriesHitTriggers = true;
		internal const float Eps = 1e-4f;
		static readonly HashSet<long> ignored = new HashSet<long>();
		static Dictionary<long, Collider[]> touching = new Dictionary<long, Collider[]>();

		internal static void Reset()
		{
			gravity = new Vector3(0f, -9.81f, 0f); queriesHitTriggers = true;
			ignored.Clear(); touching.Clear();
		}

		static long Key(Collider a, Collider b)
		{
			int x = a.GetInstanceID(), y = b.GetInstanceID();
			return x < y ? ((long)x << 32) | (uint)y : ((long)y << 32) | (uint)x;
		}
		public static void IgnoreCollision(Collider a, Collider b) { IgnoreCollision(a, b, true); }
		public static void IgnoreCollision(Collider a, Collider b, bool ignore)
		{
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return;
			if (ignore) ignored.Add(Key(a, b)); else ignored.Remove(Key(a, b));
		}
		internal static bool Ignored(Collider a, Collider b) { return ignored.Contains(Key(a, b)); }

		internal static IEnumerable<Collider> Colliders(int layerMask)
		{
			foreach (Collider c in Engine.Live<Collider>()) if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0) yield return c;
		}
		// Non-trigger colliders that can stop `self`: not of its own body, not ignored.
		internal static List<Collider> Solids(Collider self)
		{
			Component body = self.Body;
			return Colliders(AllLayers).Where(c => !c.isTrigger && c != self && (body == null || c.Body != body) && !Ignored(c, self)
				&& !(c is CharacterController && !((CharacterController)c).detectCollisions)).ToList();
		}
		// Strict overlap of two bounds on the given axes (0 x, 1 y, 2 z); touching faces do not count.
		internal static bool Overlap(Bounds a, Bounds b, params int[] axes)
		{
			foreach (int i in axes) if (At(a.max, i) <= At(b.min, i) + Eps || At(b.max, i) <= At(a.min, i) + Eps) return false;
			return true;
		}
		internal static float At(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }
		internal static Vector3 Axis(int i) { return i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward; }

		// Entry distance and face normal of a ray (unit direction) into a box; no hit when it starts inside or on it.
		static bool RayBox(Bounds b, Vector3 o, Vector3 d, out float dist, out Vector3 normal)
		{
			float near = 0f, far = float.PositiveInfinity;
			int axis = -1;
			dist = 0f; normal = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				float oi = At(o, i), di = At(d, i), lo = At(b.min, i), hi = At(b.max, i);
				if (Math.Abs(di) < 1e-9f) { if (oi < lo || oi > hi) return false; continue; }
				float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				if (t1 > near) { near = t1; axis = i; }
				far = Math.Min(far, t2);
				if (near > far) return false;
			}
			if (axis < 0 || near <= 0f) return false;
			dist = near;
			normal = Axis(axis) * (At(d, axis) > 0 ? -1f : 1f);
			return true;
		}

		static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			if (direction.sqrMagnitude < 1e-12f) return hits;
			Vector3 d = direction.normalized;
			foreach (Collider c in Colliders(layerMask))
			{
				if (c.isTrigger && !queriesHitTriggers) continue;
				float t; Vector3 n;
				if (RayBox(c.bounds, origin, d, out t, out n) && t <= maxDistance)
					hits.Add(new RaycastHit { point = origin + d * t, normal = n, distance = t, collider = c });
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}
		static bool First(List<RaycastHit> hits, out RaycastHit hit) { hit = hits.Count > 0 ? hits[0] : new RaycastHit(); return hits.Count > 0; }

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return Cast(origin, direction, maxDistance, layerMask).Count > 0; }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return First(Cast(origin, direction, maxDistance, layerMask), out hitInfo); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask); }
		/// <summary>
		/// Hits come back nearest first because Cast sorts them; the engine gives RaycastAll
		/// results in no set order.
		/// </summary>
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return Cast(origin, direction, maxDistance, layerMask).ToArray(); }
		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers) { RaycastHit h; return Linecast(start, end, out h, layerMask); }
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers) { return Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask); }
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
		{
			return Colliders(layerMask).Where(c => (!c.isTrigger || queriesHitTriggers) && c.bounds.SqrDistance(position) <= radius * radius).ToArray();
		}

		// One fixed step: rigidbodies move and land, then trigger pairs get Enter, Stay and Exit.
		internal static void FixedStep()
		{
			// Only trigger pairs are remembered between steps, so OnCollisionStay and
			// OnCollisionExit are never sent, and OnCollisionEnter comes only from a rigidbody
			// landing; the engine sends all three for solid colliders that touch.
			float dt = Time.fixedDeltaTime;
			foreach (Rigidbody rb in Engine.Live<Rigidbody>().ToArray()) if (!rb.destroyed && !rb.isKinematic) rb.Step(dt);
			List<Collider> all = Colliders(AllLayers).ToList();
			Dictionary<Collider, Component> bodies = all.ToDictionary(c => c, c => c.Body);
			Dictionary<Collider, Bounds> bounds = all.ToDictionary(c => c, c => c.bounds);
			Dictionary<long, Collider[]> now = new Dictionary<long, Collider[]>();
			for (int i = 0; i < all.Count; i++)
				for (int j = i + 1; j < all.Count; j++)
				{
					Collider a = all[i], b = all[j];
					Component ba = bodies[a], bb = bodies[b];
					if (!a.isTrigger && !b.isTrigger || ba == null && bb == null || ba == bb || Ignored(a, b) || !bounds[a].Intersects(bounds[b])) continue;
					now[Key(a, b)] = new[] { a, b };
				}
			Dictionary<long, Collider[]> before = touching;
			touching = now;
			foreach (KeyValuePair<long, Collider[]> p in now) Notify(p.Value[0], p.Value[1], before.ContainsKey(p.Key) ? "OnTriggerStay" : "OnTriggerEnter");
			foreach (KeyValuePair<long, Collider[]> p in before) if (!now.ContainsKey(p.Key)) Notify(p.Value[0], p.Value[1], "OnTriggerExit");
		}
		static void Notify(Collider a, Collider b, string message) { Send(a, message, b); Send(b, message, a); }
		internal static void Send(Collider self, string message, object arg)
		{
			GameObject go = self.gameObject;
			go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody rb = self.attachedRigidbody;
			if (rb != null && rb.gameObject != go) rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger;

		public Rigidbody attachedRigidbody
		{
			get { for (Transform t = transform; t != null; t = t.parent) { Rigidbody rb = t.GetComponent<Rigidbody>(); if (rb != null) return rb; } return null; }
		}
		// The nearest Rigidbody or CharacterController on this object or a parent: what moves this collider.
		internal Component Body
		{
			get { for (Transform t = transform; t != null; t = t.parent) { Component c = (Component)t.GetComponent<Rigidbody>() ?? t.GetComponent<CharacterController>(); if (c != null) return c; } return null; }
		}
		public Bounds bounds { get { return WorldBounds(); } }
		internal virtual Bounds WorldBounds() { return Box(Vector3.zero, Abs(transform.lossyScale) * 0.5f); }

		internal static Vector3 Abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }
		// A box of world half-size `half` around the local point `center`, turned with the transform, as axis-aligned bounds.
		internal Bounds Box(Vector3 center, Vector3 half)
		{
			Quaternion r = transform.rotation;
			Vector3 e = Abs(r * new Vector3(half.x, 0f, 0f)) + Abs(r * new Vector3(0f, half.y, 0f)) + Abs(r * new Vector3(0f, 0f, half.z));
			return new Bounds(transform.TransformPoint(center), e * 2f);
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero, size = Vector3.one;
		internal override Bounds WorldBounds() { return Box(center, Vector3.Scale(Abs(transform.lossyScale), size) * 0.5f); }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		internal override Bounds WorldBounds()
		{
			Vector3 s = Abs(transform.lossyScale);
			return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * radius * Math.Max(s.x, Math.Max(s.y, s.z))));
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity, angularVelocity;
		public float mass = 1f, drag, angularDrag = 0.05f, maxAngularVelocity = 7f, maxDepenetrationVelocity = 1e32f;
		public bool useGravity = true, isKinematic;
		public RigidbodyConstraints constraints;
		Collider restingOn;

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }

		public Vector3 GetPointVelocity(Vector3 worldPoint) { return velocity + Vector3.Cross(angularVelocity, worldPoint - transform.position); }
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { velocity += Change(force, mode); }
		public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(transform.TransformDirection(force), mode); }
		public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force)
		{
			// Torque is treated as an angular change scaled by mass alone, with no inertia tensor
			// as the engine uses, and the cap to maxAngularVelocity is applied at once rather than
			// during the step.
			angularVelocity += Change(transform.TransformDirection(new Vector3(x, y, z)), mode);
			if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
		}
		Vector3 Change(Vector3 f, ForceMode mode)
		{
			float dt = Time.fixedDeltaTime, m = mass > 0f ? mass : 1f;
			return mode == ForceMode.Force ? f * dt / m : mode == ForceMode.Impulse ? f / m : mode == ForceMode.Acceleration ? f * dt : f;
		}

		internal override void AfterClone() { restingOn = null; }

		internal void Step(float dt)
		{
			if (useGravity) velocity += Physics.gravity * dt;
			velocity *= 1f / (1f + drag * dt);
			angularVelocity *= 1f / (1f + angularDrag * dt);
			for (int i = 0; i < 3; i++)
			{
				if (((int)constraints & (2 << i)) != 0) velocity -= Physics.Axis(i) * Physics.At(velocity, i);
				if (((int)constraints & (16 << i)) != 0) angularVelocity -= Physics.Axis(i) * Physics.At(angularVelocity, i);
			}
			Collider own = GetComponentsInChildren<Collider>().FirstOrDefault(c => c.enabled && !c.isTrigger && c.attachedRigidbody == this);
			Bounds before = own != null ? own.bounds : new Bounds();
			// Solid colliders stop this body only from above, through Land; moving sideways or
			// upward it passes through them, where the engine would block it or push it back.
			transform.position += velocity * dt;
			float w = angularVelocity.magnitude;
			if (w > 1e-6f) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity / w) * transform.rotation;
			if (own != null) Land(own, before, own.bounds);
		}

		// Stops on the top of a non-trigger collider it fell onto (or sank into by less than 5 cm); OnCollisionEnter on
		// the first touch.
		void Land(Collider own, Bounds before, Bounds after)
		{
			Collider floor = null;
			float top = float.NegativeInfinity;
			foreach (Collider c in Physics.Colliders(Physics.AllLayers))
			{
				if (c.isTrigger || c.attachedRigidbody == this || Physics.Ignored(c, own) || !Physics.Overlap(c.bounds, after, 0, 2)) continue;
				float y = c.bounds.max.y;
				if (before.min.y >= y - 0.05f && after.min.y <= y + Physics.Eps && y > top) { top = y; floor = c; }
			}
			Collider was = restingOn;
			restingOn = floor;
			if (floor == null) return;
			Vector3 hitVelocity = velocity;
			transform.position += Vector3.up * (top - after.min.y);
			if (velocity.y < 0f) velocity.y = 0f;
			if (floor == was) return;
			Physics.Send(own, "OnCollisionEnter", new Collision { collider = floor, relativeVelocity = -hitVelocity });
			Physics.Send(floor, "OnCollisionEnter", new Collision { collider = own, relativeVelocity = hitVelocity });
		}
	}

	public class CharacterController : Collider
	{
		public Vector3 center = Vector3.zero;
		/// <summary>
		/// skinWidth is stored but never read here, and there is no slopeLimit; the engine's
		/// controller keeps a skin gap and refuses slopes steeper than its limit.
		/// </summary>
		public float radius = 0.5f, height = 2f, stepOffset = 0.3f, skinWidth = 0.08f;
		public bool detectCollisions = true;
		public bool isGrounded { get; private set; }
		public CollisionFlags collisionFlags { get; private set; }
		public Vector3 velocity { get; private set; }

		// Upright whatever the rotation, as the engine's controller capsule is.
		internal override Bounds WorldBounds()
		{
			Vector3 s = Abs(transform.lossyScale);
			float r = radius * Math.Max(s.x, s.z);
			return new Bounds(transform.TransformPoint(center), new Vector3(2f * r, Math.Max(height * s.y, 2f * r), 2f * r));
		}

		// Moves along x, then z, stopping at walls (a step up to stepOffset is no wall), then lands on the highest top
		// under the footprint (also one it is sunk into by less than stepOffset) or stops under a ceiling.
		// OnControllerColliderHit for each collider that stopped it.
		public CollisionFlags Move(Vector3 motion)
		{
			collisionFlags = CollisionFlags.None;
			isGrounded = false;
			// A disabled or inactive controller returns None silently here; the engine logs an
			// error when Move is called on an inactive controller.
			if (!enabled || destroyed || !gameObject.activeInHierarchy) return collisionFlags;
			Bounds b = bounds, start = b;
			List<Collider> solids = Physics.Solids(this);
			List<ControllerColliderHit> hits = new List<ControllerColliderHit>();
			foreach (int i in new[] { 0, 2 })
			{
				float m = Physics.At(motion, i);
				Collider wall = null;
				foreach (Collider c in solids)
				{
					Bounds o = c.bounds;
					if (o.max.y <= b.min.y + stepOffset + Physics.Eps || !Physics.Overlap(o, b, 1, 2 - i)) continue;
					float lo = Physics.At(o.min, i), hi = Physics.At(o.max, i);
					if (m > 0f && Physics.At(b.max, i) <= lo + Physics.Eps && Physics.At(b.max, i) + m > lo) { m = Math.Max(0f, lo - Physics.At(b.max, i)); wall = c; }
					if (m < 0f && Physics.At(b.min, i) >= hi - Physics.Eps && Physics.At(b.min, i) + m < hi) { m = Math.Min(0f, hi - Physics.At(b.min, i)); wall = c; }
				}
				b.center += Physics.Axis(i) * m;
				if (wall != null)
				{
					collisionFlags |= CollisionFlags.Sides;
					Vector3 n = Physics.Axis(i) * (Physics.At(motion, i) > 0f ? -1f : 1f);
					hits.Add(Hit(wall, wall.bounds.ClosestPoint(b.center), n, motion));
				}
			}
			float my = motion.y, feet = b.min.y;
			Collider floor = null, roof = null;
			float top = float.NegativeInfinity;
			foreach (Collider c in solids)
			{
				Bounds o = c.bounds;
				if (!Physics.Overlap(o, b, 0, 2)) continue;
				if (o.max.y <= feet + stepOffset + Physics.Eps && o.max.y > top) { top = o.max.y; floor = c; }
				else if (my > 0f && o.min.y >= b.max.y - Physics.Eps && b.max.y + my > o.min.y) { my = Math.Max(0f, o.min.y - b.max.y); roof = c; }
			}
			if (floor != null && feet + motion.y <= top + Physics.Eps)
			{
				my = top - feet; roof = null;
				collisionFlags |= CollisionFlags.Below;
				hits.Add(Hit(floor, new Vector3(b.center.x, top, b.center.z), Vector3.up, motion));
			}
			else floor = null;
			if (roof != null)
			{
				collisionFlags |= CollisionFlags.Above;
				hits.Add(Hit(roof, new Vector3(b.center.x, roof.bounds.min.y, b.center.z), -Vector3.up, motion));
			}
			b.center += Vector3.up * my;
			Vector3 moved = b.center - start.center;
			transform.position += moved;
			isGrounded = (collisionFlags & CollisionFlags.Below) != 0;
			velocity = Time.deltaTime > 0f ? moved / Time.deltaTime : Vector3.zero;
			foreach (ControllerColliderHit h in hits) if (!destroyed) gameObject.SendMessage("OnControllerColliderHit", h, SendMessageOptions.DontRequireReceiver);
			return collisionFlags;
		}
		ControllerColliderHit Hit(Collider c, Vector3 point, Vector3 normal, Vector3 motion)
		{
			return new ControllerColliderHit { controller = this, collider = c, point = point, normal = normal, moveDirection = motion.normalized, moveLength = motion.magnitude };
		}
	}

	public class Joint : Component
	{
		/// <summary>
		/// Joints here constrain nothing: no bodies are linked, and only this flag is stored.
		/// </summary>
		public bool enablePreprocessing = true;
	}

	public class CharacterJoint : Joint
	{
		public bool enableProjection;
	}
}
