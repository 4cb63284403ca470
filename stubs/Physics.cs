// Stand-in for Unity's physics: box colliders, raycasts, a grounded character controller, triggers.
using System.Collections.Generic;

namespace UnityEngine {
	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

	public enum CollisionFlags { None = 0, Sides = 1, CollidedSides = 1, Above = 2, CollidedAbove = 2, Below = 4, CollidedBelow = 4 }

	public struct LayerMask {
		public int value;
		public static implicit operator int(LayerMask m) => m.value;
		public static implicit operator LayerMask(int v) => new LayerMask { value = v };
	}

	public struct RaycastHit {
		public Transform transform;
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
	}

	public class Collider : Component {
		public bool enabled = true;
		public bool isTrigger;
		public Vector3 size = Vector3.one;

		/// <summary>
		/// Every collider is an axis-aligned box of size times lossyScale, centred on the
		/// transform, with rotation ignored, unlike Unity's colliders.
		/// </summary>
		internal Vector3 Half() => Vector3.Scale(size, transform.lossyScale) * 0.5f;

		internal bool Contains(Vector3 p) {
			Vector3 d = p - transform.position, h = Half();
			return Mathf.Abs(d.x) <= h.x && Mathf.Abs(d.y) <= h.y && Mathf.Abs(d.z) <= h.z;
		}

		// Distance along the unit ray to the box; -1 if missed or if the ray starts inside.
		internal float Hit(Vector3 o, Vector3 d, out Vector3 n) {
			Vector3 c = transform.position, h = Half();
			float tin = float.NegativeInfinity, tout = float.PositiveInfinity;
			n = Vector3.zero;
			if(!Slab(o.x - c.x, d.x, h.x, Vector3.right, ref tin, ref tout, ref n) || !Slab(o.y - c.y, d.y, h.y, Vector3.up, ref tin, ref tout, ref n)
				|| !Slab(o.z - c.z, d.z, h.z, Vector3.forward, ref tin, ref tout, ref n)) return -1;
			return tin > tout || tin < 0 ? -1 : tin;
		}

		static bool Slab(float o, float d, float h, Vector3 axis, ref float tin, ref float tout, ref Vector3 n) {
			if(d == 0) return Mathf.Abs(o) <= h;
			float s = d > 0 ? 1 : -1, a = (-s * h - o) / d;
			if(a > tin) { tin = a; n = axis * -s; }
			tout = Mathf.Min(tout, (s * h - o) / d);
			return true;
		}
	}

	public class Rigidbody : Component {
		public Vector3 velocity;
		public float mass = 1;

		/// <summary>
		/// Velocity changes at once, and nothing here moves the body or applies gravity, unlike
		/// Unity, which applies forces during the physics step.
		/// </summary>
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) {
			float k = mode == ForceMode.Force || mode == ForceMode.Impulse ? 1 / mass : 1;
			if(mode == ForceMode.Force || mode == ForceMode.Acceleration) k *= Time.deltaTime;
			velocity += force * k;
		}
	}

	public class CharacterController : Component {
		public bool enabled = true;
		public float height = 2;
		public bool isGrounded;
		public Vector3 velocity;

		/// <summary>
		/// Only grounding is resolved: the controller passes through colliders sideways and from
		/// below, unlike Unity's CharacterController, which stops against them.
		/// </summary>
		public CollisionFlags Move(Vector3 motion) {
			Vector3 old = transform.position, p = old + motion;
			Terrain terrain = Terrain.activeTerrain;
			float bottom = old.y - height / 2, ground = terrain != null ? terrain.Ground(p) : float.NegativeInfinity;
			foreach(Collider c in Physics.All<Collider>()) {
				if(!c.enabled || c.isTrigger || c.transform.root == transform.root) continue;
				float top = c.transform.position.y + c.Half().y;
				if(c.Contains(new Vector3(p.x, top, p.z)) && top <= bottom + 0.05f && top > ground) ground = top;
			}
			isGrounded = p.y - height / 2 <= ground;
			if(isGrounded) p.y = ground + height / 2;
			transform.position = p;
			velocity = Time.deltaTime > 0 ? (p - old) / Time.deltaTime : Vector3.zero;
			return isGrounded ? CollisionFlags.CollidedBelow : CollisionFlags.None;
		}
	}

	public static class Physics {
		static HashSet<(CharacterController, Collider)> pairs = new();

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit) {
			return Raycast(origin, direction, out hit, float.PositiveInfinity, -1);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask) {
			hit = new RaycastHit();
			Vector3 d = direction.normalized;
			if(d == Vector3.zero) return false;
			float best = maxDistance;
			bool found = false;
			foreach(Collider c in All<Collider>()) {
				if(!c.enabled || c.isTrigger || (layerMask & 1 << c.gameObject.layer) == 0) continue;
				float t = c.Hit(origin, d, out Vector3 n);
				if(t >= 0 && t <= best) {
					best = t;
					found = true;
					hit = new RaycastHit { transform = c.transform, point = origin + d * t, normal = n, distance = t, collider = c };
				}
			}
			Terrain terrain = Terrain.activeTerrain;
			if(terrain != null && (layerMask & (1 << terrain.gameObject.layer)) != 0) {
				// With an infinite maxDistance and no collider hit, the terrain is searched only
				// to 3000; Unity has no such cut-off.
				float t = terrain.Ray(origin, d, float.IsInfinity(best) ? 3000 : best);
				if(t >= 0) {
					Vector3 p = origin + d * t, s = terrain.terrainData.size, o = terrain.transform.position;
					hit = new RaycastHit { transform = terrain.transform, point = p, distance = t,
						normal = terrain.terrainData.Normal((p.x - o.x) / s.x, (p.z - o.z) / s.z) };
					found = true;
				}
			}
			return found;
		}

		internal static void Reset() {
			pairs.Clear();
			Terrain.found = null;
		}

		internal static void Step() {
			var triggers = All<Collider>().FindAll(t => t.enabled && t.isTrigger);
			var now = new HashSet<(CharacterController, Collider)>();
			foreach(CharacterController c in All<CharacterController>()) {
				if(c.enabled) foreach(Collider t in triggers) if(t.Contains(c.transform.position)) now.Add((c, t));
			}
			foreach(var p in pairs) {
				if(!now.Contains(p) && p.Item1 != null && p.Item2 != null) Engine.Send(p.Item1.gameObject, "OnTriggerExit", p.Item2);
			}
			foreach(var p in now) {
				if(p.Item1 != null && p.Item2 != null) Engine.Send(p.Item1.gameObject, pairs.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter", p.Item2);
			}
			pairs = now;
		}

		// The components of type T on the scene's active objects.
		internal static List<T> All<T>() where T : Component {
			var l = new List<T>();
			foreach(GameObject go in Engine.Objects()) if(go.activeInHierarchy) l.AddRange(go.GetComponents<T>());
			return l;
		}
	}
}
