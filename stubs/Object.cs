// Stand-in for Unity's object model (the engine these machines lack): objects, GameObjects, components, transforms, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		internal bool destroyed;

		public virtual string name { get; set; }

		public static T Instantiate<T>(T original) where T : Object {
			if(original is Component) {
				Component c = (Component)(Object)original;
				Dictionary<Object, Object> map = Clone(c.gameObject);
				return (T)map[c];
			}
			if(original is GameObject) return (T)Clone((GameObject)(Object)original)[original];
			T copy = (T)original.MemberwiseClone();
			copy.name = original.name + "(Clone)";
			return copy;
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			T copy = Instantiate(original);
			Transform t = copy is GameObject ? ((GameObject)(Object)copy).transform : ((Component)(Object)copy).transform;
			t.position = position;
			t.rotation = rotation;
			return copy;
		}

		// Copies the whole hierarchy; references into it are pointed at the copy's objects
		static Dictionary<Object, Object> Clone(GameObject original) {
			var map = new Dictionary<Object, Object>();
			var copies = new List<Object>();
			Copy(original, map, copies);
			foreach(Object copy in copies) {
				foreach(FieldInfo field in Fields(copy.GetType())) {
					field.SetValue(copy, Remap(field.GetValue(copy), map));
				}
				if(copy is Behaviour) ((Behaviour)copy).started = false;
				if(copy is GameObject) Engine.Register((GameObject)copy);
			}
			GameObject root = (GameObject)map[original];
			root.name = original.name + "(Clone)";
			root.transform.parentTransform = null;
			return map;
		}

		static void Copy(GameObject original, Dictionary<Object, Object> map, List<Object> copies) {
			foreach(Object o in new List<Object>(original.components) { original }) {
				// Every field is copied here, private and unserialized ones too; Unity copies only
				// serialized fields, so the other fields start at their defaults in its clones.
				Object copy = (Object)o.MemberwiseClone();
				copy.destroyed = false;
				map[o] = copy;
				copies.Add(copy);
			}
			foreach(Transform child in original.transform.children) Copy(child.gameObject, map, copies);
		}

		static object Remap(object value, Dictionary<Object, Object> map) {
			Object mapped;
			if(value is Object) return map.TryGetValue((Object)value, out mapped) ? mapped : value;
			if(value is Array) {
				Array array = (Array)((Array)value).Clone();
				for(int i = 0; i < array.Length; i++) array.SetValue(Remap(array.GetValue(i), map), i);
				return array;
			}
			if(value is IList && value.GetType().IsGenericType) {
				IList list = (IList)Activator.CreateInstance(value.GetType());
				foreach(object item in (IList)value) list.Add(Remap(item, map));
				return list;
			}
			if(value is IDictionary) return Activator.CreateInstance(value.GetType(), value);
			return value;
		}

		static Dictionary<Type, List<FieldInfo>> fields = new Dictionary<Type, List<FieldInfo>>();

		static List<FieldInfo> Fields(Type type) {
			List<FieldInfo> list;
			if(!fields.TryGetValue(type, out list)) {
				list = new List<FieldInfo>();
				for(Type t = type; t != typeof(object); t = t.BaseType) {
					list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
				}
				fields[type] = list;
			}
			return list;
		}

		/// <summary>
		/// Marks the object destroyed at once, so it compares equal to null right after the call;
		/// Unity destroys objects only at the end of the current frame.
		/// </summary>
		public static void Destroy(Object obj) {
			if(obj is null || obj.destroyed) return;
			obj.destroyed = true;
			if(obj is GameObject) {
				GameObject g = (GameObject)obj;
				foreach(Component c in g.components) c.destroyed = true;
				foreach(Transform child in g.transform.children) Destroy(child.gameObject);
				if(g.transform.parentTransform != null) g.transform.parentTransform.children.Remove(g.transform);
			}
			else if(obj is Component) {
				((Component)obj).gameObject.components.Remove((Component)obj);
			}
		}

		public static void Destroy(Object obj, float t) {
			Engine.DestroyLater(obj, t);
		}

		public static bool operator ==(Object a, Object b) {
			bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
			if(aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return o != null; }

		public override string ToString() { return name; }
	}

	public class GameObject : Object {
		internal List<Component> components = new List<Component>();
		Transform transformComponent;
		bool active = true;

		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") {
		}

		public GameObject(string name, params Type[] components) {
			this.name = name;
			transformComponent = (Transform)AddComponent(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? typeof(RectTransform) : typeof(Transform));
			foreach(Type type in components) {
				if(type != typeof(RectTransform)) AddComponent(type);
			}
			Engine.Register(this);
		}

		public Transform transform { get { return transformComponent; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy { get { return active && (transform.parentTransform == null || transform.parentTransform.gameObject.activeInHierarchy); } }

		public void SetActive(bool value) {
			bool was = activeInHierarchy;
			active = value;
			if(was && !activeInHierarchy) Engine.StopInactive();
			if(!was && activeInHierarchy) {
				foreach(MonoBehaviour b in GetComponentsInChildren<MonoBehaviour>()) {
					if(b.enabled && b.started) Engine.Call(b, "OnEnable");
				}
			}
		}

		public Component AddComponent(Type type) {
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}

		public T GetComponent<T>() {
			if(destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
			foreach(Component c in components) {
				if(c is T) return (T)(object)c;
			}
			return default(T);
		}

		public T[] GetComponents<T>() {
			var list = new List<T>();
			foreach(Component c in components) {
				if(c is T) list.Add((T)(object)c);
			}
			return list.ToArray();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
			var list = new List<T>();
			if(includeInactive || activeInHierarchy) {
				list.AddRange(GetComponents<T>());
				foreach(Transform child in transform.children) list.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
			}
			return list.ToArray();
		}

		public static GameObject FindGameObjectWithTag(string tag) {
			GameObject[] found = FindGameObjectsWithTag(tag);
			return found.Length > 0 ? found[0] : null;
		}

		/// <summary>
		/// A tag that is not defined gives an empty array here, unlike Unity, which throws; as in
		/// Unity, only active objects are returned.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) {
			return Engine.Objects().FindAll(g => g.tag == tag && g.activeInHierarchy).ToArray();
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
	}

	public class Behaviour : Component {
		bool on = true;
		internal bool started;

		public bool enabled {
			get { return on; }
			// Turning a behaviour off calls no OnDisable here, unlike Unity, which calls OnDisable
			// whenever an enabled behaviour on an active object is disabled.
			set {
				bool was = on;
				on = value;
				if(value && !was && started && gameObject.activeInHierarchy) Engine.Call(this, "OnEnable");
			}
		}
	}

	public class MonoBehaviour : Behaviour {
		public Coroutine StartCoroutine(IEnumerator routine) {
			return Engine.StartCoroutine(this, routine);
		}

		public Coroutine StartCoroutine(string methodName) {
			return StartCoroutine((IEnumerator)Engine.Method(GetType(), methodName, 0).Invoke(this, null));
		}

		public void StopCoroutine(Coroutine routine) {
			if(routine != null) routine.stopped = true;
		}
	}

	public class MissingReferenceException : Exception {
		public MissingReferenceException(string message) : base(message) { }
	}

	public class Coroutine {
		internal IEnumerator routine;
		internal MonoBehaviour owner;
		internal double wakeAt;
		internal int frame;
		internal bool stopped;
	}

	public class WaitForSeconds {
		internal float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class Transform : Component, IEnumerable {
		internal Transform parentTransform;
		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent { get { return parentTransform; } set { SetParent(value); } }
		public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		public Vector3 position {
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 lossyScale { get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); } }
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public void SetParent(Transform newParent) {
			SetParent(newParent, true);
		}

		public void SetParent(Transform newParent, bool worldPositionStays) {
			Vector3 p = position;
			Quaternion r = rotation;
			if(parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = newParent;
			if(newParent != null) newParent.children.Add(this);
			if(worldPositionStays) {
				position = p;
				rotation = r;
			}
		}

		public void SetAsLastSibling() {
			if(parentTransform != null) {
				parentTransform.children.Remove(this);
				parentTransform.children.Add(this);
			}
		}

		public void LookAt(Transform target) {
			rotation = Quaternion.LookRotation(target.position - position);
		}

		public void Rotate(float x, float y, float z) {
			localRotation = localRotation * Quaternion.Euler(x, y, z);
		}

		public Vector3 TransformDirection(Vector3 direction) {
			return rotation * direction;
		}

		public Vector3 TransformPoint(Vector3 point) {
			Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, point);
			return parentTransform == null ? p : parentTransform.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 point) {
			Vector3 p = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
			p = Quaternion.Inverse(localRotation) * (p - localPosition);
			return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
		}
	}

	public class RectTransform : Transform {
		public Vector2 sizeDelta;

		/// <summary>
		/// Here the anchored position is just the local position; in Unity it is measured from the
		/// anchors and pivot.
		/// </summary>
		public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = value; } }
	}
}
