// Stand-in for the Unity engine: the object model (objects, game objects, components, transforms, coroutines).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;

		public virtual string name { get; set; }

		static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b) { return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		/// <summary>
		/// Only references are compared, so a destroyed object does not equal null through Equals
		/// here, while Unity's Equals treats it as null, just as == does.
		/// </summary>
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }
		/// <summary>
		/// This gives the bare name, while Unity appends the type in brackets after it.
		/// </summary>
		public override string ToString() { return name; }

		public static Object Instantiate(Object original)
		{
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			return Instantiate(original, src.transform.position, src.transform.rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Component comp = original as Component;
			GameObject src = comp != null ? comp.gameObject : (GameObject)original;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = Clone(src, map);
			clone.name = src.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map.ToList())
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopyFields(pair.Key, pair.Value, map);
				}
			}
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			EngineHost.Awaken(clone);
			return comp != null ? map[comp] : clone;
		}

		static GameObject Clone(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name, true);
			go.activeSelf = src.activeSelf;
			go.tag = src.tag;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			foreach (Component c in src.components.Skip(1))
			{
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.go = go;
				go.components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in src.transform.children)
			{
				Clone(child.gameObject, map).transform.SetParentRaw(go.transform);
			}
			return go;
		}

		// Copies what Unity serializes: public and [SerializeField] fields (all fields of the engine's own components)
		static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			if (from is Behaviour)
			{
				((Behaviour)to).enabled = ((Behaviour)from).enabled;
			}
			bool engine = from.GetType().Assembly == typeof(Object).Assembly;
			for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if ((f.IsPublic || engine || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
					{
						f.SetValue(to, CopyValue(f.GetValue(from), map));
					}
				}
			}
		}

		static object CopyValue(object v, Dictionary<Object, Object> map)
		{
			Object o = v as Object;
			if (o != null)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			if (v == null || v is string || v.GetType().IsValueType)
			{
				return v;
			}
			if (v is Array)
			{
				Array a = (Array)((Array)v).Clone();
				for (int i = 0; i < a.Length; i++)
				{
					a.SetValue(CopyValue(a.GetValue(i), map), i);
				}
				return a;
			}
			if (v is IList)
			{
				IList list = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in (IList)v)
				{
					list.Add(CopyValue(e, map));
				}
				return list;
			}
			if (v.GetType().IsDefined(typeof(SerializableAttribute), false) && !(v is Delegate))
			{
				object copy = Activator.CreateInstance(v.GetType(), true);
				CopyFields(v, copy, map);
				return copy;
			}
			return v;
		}

		public static void Destroy(Object obj)
		{
			if (obj != null)
			{
				EngineHost.destroyQueue.Add(obj);
			}
		}

		public static void DestroyImmediate(Object obj)
		{
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if (go != null)
			{
				foreach (Transform child in go.transform.children.ToArray())
				{
					DestroyImmediate(child.gameObject);
				}
				foreach (Component c in go.components.ToArray())
				{
					DestroyImmediate(c);
				}
				go.transform.SetParentRaw(null);
				EngineHost.objects.Remove(go);
				go.destroyed = true;
			}
			else if (comp != null && !comp.destroyed)
			{
				MonoBehaviour mb = comp as MonoBehaviour;
				if (mb != null && mb.awoken)
				{
					// Only OnDestroy runs, while Unity first calls OnDisable on an enabled
					// behaviour of an active game object.
					mb.Call("OnDestroy");
				}
				comp.destroyed = true;
				if (!(comp is Transform))
				{
					comp.gameObject.components.Remove(comp);
				}
			}
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return EngineHost.objects.ToArray().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
		}

		public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }

		public static Object FindObjectOfType(Type type)
		{
			return FindObjectsOfType<Component>().FirstOrDefault(c => type.IsInstanceOfType(c));
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool inScene;
		public bool activeSelf { get; internal set; }
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		// A game object outside the scene (inScene false) is a prefab asset: no lifecycle, no updates
		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			this.inScene = inScene;
			activeSelf = true;
			Transform t = new Transform();
			t.go = this;
			components.Add(t);
			if (inScene)
			{
				EngineHost.objects.Add(this);
			}
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return (Transform)components[0]; } }

		public bool activeInHierarchy
		{
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			activeSelf = value;
			EngineHost.Awaken(this);
		}

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(r.type) == null)
				{
					AddComponent(r.type);
				}
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			EngineHost.Awaken(this);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c)); }
		public T GetComponent<T>() where T : Component { return components.OfType<T>().FirstOrDefault(); }
		public T GetComponentInChildren<T>() where T : Component { return GetComponentsInChildren<T>().FirstOrDefault(); }

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			List<T> found = new List<T>();
			Collect(found);
			return found.ToArray();
		}

		void Collect<T>(List<T> found) where T : Component
		{
			if (activeSelf)
			{
				found.AddRange(components.OfType<T>());
				foreach (Transform child in transform.children)
				{
					child.gameObject.Collect(found);
				}
			}
		}
	}

	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public T GetComponent<T>() where T : Component { return go.GetComponent<T>(); }
		public T GetComponentInChildren<T>() where T : Component { return go.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() where T : Component { return go.GetComponentsInChildren<T>(); }
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// This is a plain flag, so setting it calls no OnEnable or OnDisable, unlike Unity.
		/// </summary>
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		// Unity's messages (Awake, Start, Update...) are found by name, private ones included
		internal void Call(string message)
		{
			var key = (GetType(), message);
			MethodInfo m;
			if (!methods.TryGetValue(key, out m))
			{
				for (Type t = GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				}
				methods[key] = m;
			}
			if (m != null)
			{
				try
				{
					// A message written as an iterator, such as an IEnumerator Start, only builds
					// its enumerator here, so none of its body runs, whereas Unity starts it as a
					// coroutine.
					m.Invoke(this, null);
				}
				catch (TargetInvocationException e)
				{
					Debug.LogException(e.InnerException);
				}
			}
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = this, routine = routine };
			c.Step();
			return c;
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal int frame;
		internal float until;
		internal bool endOfFrame;

		// Runs to the next yield and files the coroutine under what it waits for
		internal void Step()
		{
			EngineHost.coroutines.Remove(this);
			bool more;
			try
			{
				more = routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (more)
			{
				WaitForSeconds wait = routine.Current as WaitForSeconds;
				frame = Time.frameCount;
				until = wait != null ? Time.time + wait.seconds : 0;
				endOfFrame = routine.Current is WaitForEndOfFrame;
				EngineHost.coroutines.Add(this);
			}
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform parentT;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;

		public Vector3 position
		{
			get { return parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
			set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
			set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
		}

		// Keeps the world position and rotation, as Unity does
		public Transform parent
		{
			get { return parentT; }
			set
			{
				Vector3 p = position;
				Quaternion r = rotation;
				SetParentRaw(value);
				position = p;
				rotation = r;
				EngineHost.Awaken(gameObject);
			}
		}

		internal void SetParentRaw(Transform value)
		{
			if (parentT != null)
			{
				parentT.children.Remove(this);
			}
			parentT = value;
			if (value != null)
			{
				value.children.Add(this);
			}
		}

		public Vector3 up { get { return rotation * Vector3.up; } }
		public int childCount { get { return children.Count; } }

		/// <summary>
		/// No scale is modelled, so points map through rotation and position only, while Unity also
		/// applies the transform's scale.
		/// </summary>
		public Vector3 TransformPoint(Vector3 p) { return position + rotation * p; }
		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public Vector3 InverseTransformPoint(Vector3 p) { return Quaternion.Inverse(rotation) * (p - position); }

		/// <summary>
		/// Only a direct child with exactly this name matches, while Unity also accepts a
		/// slash-separated path down through grandchildren.
		/// </summary>
		public Transform FindChild(string name) { return children.FirstOrDefault(c => c.name == name); }

		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type type;
		public RequireComponent(Type type) { this.type = type; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ContextMenu : Attribute
	{
		public ContextMenu(string itemName) { }
	}
}
