// Stand-in for UnityEngine (Object, Component, Behaviour, MonoBehaviour, GameObject): the object
// model and the component life cycle that Unity would run. It renders nothing.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string m_name = string.Empty;
		internal bool m_destroyed;

		public virtual string name { get { return m_name; } set { m_name = value; } }

		/// <summary>A destroyed object compares equal to null, as in Unity.</summary>
		public static bool operator ==(Object a, Object b)
		{
			bool an = ReferenceEquals(a, null) || a.m_destroyed;
			bool bn = ReferenceEquals(b, null) || b.m_destroyed;
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object other ? this == other : (o == null && m_destroyed); }
		public override int GetHashCode() { return base.GetHashCode(); }

		public static Object Instantiate(Object original)
		{
			if (original is GameObject go) return Scene.Clone(go);
			Component c = (Component)original;
			GameObject copy = Scene.Clone(c.gameObject);
			return copy.GetComponent(c.GetType());
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object o = Instantiate(original);
			Transform t = o is GameObject g ? g.transform : ((Component)o).transform;
			t.position = position;
			t.localEulerAngles = new Vector3(0, 0, rotation.z);
			return o;
		}

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (obj == null) return;
			Scene.QueueDestroy(obj, t);
		}
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;
		internal bool m_started;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.transform; } }
		public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public Renderer renderer { get { return m_gameObject.GetComponent<Renderer>(); } }
		public AudioSource audio { get { return m_gameObject.GetComponent<AudioSource>(); } }
		public GUIText guiText { get { return m_gameObject.GetComponent<GUIText>(); } }

		internal virtual void Tick(float dt) { }
	}

	/// <summary>
	/// Has no enabled flag here, so every started MonoBehaviour gets Update and LateUpdate, unlike
	/// Unity, which skips disabled ones.
	/// </summary>
	public class Behaviour : Component { }

	public class MonoBehaviour : Behaviour { }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		readonly Transform m_transform;
		int m_layer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			Scene.Register(this);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		public int layer { get { return m_layer; } set { m_layer = value; } }

		public T AddComponent<T>() where T : Component, new()
		{
			return (T)AddComponent(typeof(T));
		}

		internal Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type);
			c.m_gameObject = this;
			m_components.Add(c);
			Scene.Register(c);
			Scene.Send(c, "Awake");
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_components)
				if (!c.m_destroyed && c is T t) return t;
			return default(T);
		}

		internal Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
				if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public static GameObject Find(string name)
		{
			return Scene.Find(name);
		}
	}

	/// <summary>
	/// The scene's object list and the frame loop: Awake at AddComponent, Start before the first
	/// Update, Update then LateUpdate in creation order, destruction at the end of the frame.
	/// </summary>
	internal static class Scene
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Component> components = new List<Component>();
		static readonly List<KeyValuePair<Object, float>> timed = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		internal static void Register(GameObject go) { objects.Add(go); }
		internal static void Register(Component c) { components.Add(c); }

		internal static void Send(Component c, string message)
		{
			Type t = c.GetType();
			string key = t.FullName + "." + message;
			MethodInfo m;
			if (!methods.TryGetValue(key, out m))
			{
				m = null;
				for (Type s = t; s != null && s != typeof(MonoBehaviour) && m == null; s = s.BaseType)
					m = s.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				methods[key] = m;
			}
			if (m != null)
			{
				// Rethrows the script's exception, ending the frame, unlike Unity, which logs it
				// and goes on with the other scripts.
				try { m.Invoke(c, null); }
				catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
			}
		}

		internal static GameObject Find(string name)
		{
			foreach (GameObject go in objects)
				if (!go.m_destroyed && go.name == name) return go;
			return null;
		}

		internal static GameObject Clone(GameObject original)
		{
			GameObject copy = new GameObject(original.name + "(Clone)");
			copy.layer = original.layer;
			Transform ot = original.transform;
			copy.transform.localPosition = ot.position;
			copy.transform.localEulerAngles = new Vector3(0, 0, ot.worldAngle);
			copy.transform.localScale = ot.lossyScale;
			foreach (Component c in original.m_components.ToArray())
			{
				if (c is Transform || c.m_destroyed) continue;
				// AddComponent runs Awake before the fields below are copied, and every instance
				// field is copied, private ones included. In Unity, the clone's Awake already sees
				// copied values, and only serialized fields are copied.
				Component n = copy.AddComponent(c.GetType());
				foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (f.DeclaringType != typeof(Component) && f.DeclaringType != typeof(Object))
						f.SetValue(n, f.GetValue(c));
			}
			foreach (Transform child in ot.m_children.ToArray())
				Clone(child.gameObject).transform.SetParentLocal(copy.transform, child);
			return copy;
		}

		internal static void QueueDestroy(Object obj, float t)
		{
			timed.Add(new KeyValuePair<Object, float>(obj, t));
		}

		internal static void Frame(float dt)
		{
			Component[] live = components.ToArray();
			foreach (Component c in live)
			{
				if (c.m_destroyed || c.m_started || !(c is MonoBehaviour)) continue;
				c.m_started = true;
				Send(c, "Start");
			}
			foreach (Component c in live)
				if (!c.m_destroyed && c.m_started) Send(c, "Update");
			foreach (Component c in live)
				if (!c.m_destroyed && c.m_started) Send(c, "LateUpdate");
			foreach (Component c in live)
				if (!c.m_destroyed) c.Tick(dt);
			EndOfFrame(dt);
		}

		static void EndOfFrame(float dt)
		{
			List<Object> due = new List<Object>();
			for (int i = 0; i < timed.Count; i++)
			{
				float left = timed[i].Value - dt;
				if (timed[i].Value <= 0f) { due.Add(timed[i].Key); timed.RemoveAt(i); i--; }
				else timed[i] = new KeyValuePair<Object, float>(timed[i].Key, left <= 0f ? 0f : left);
			}
			foreach (Object o in due) Kill(o);
			components.RemoveAll(c => c.m_destroyed);
			objects.RemoveAll(g => g.m_destroyed);
		}

		static void Kill(Object o)
		{
			if (ReferenceEquals(o, null) || o.m_destroyed) return;
			if (o is GameObject go)
			{
				go.m_destroyed = true;
				foreach (Transform child in go.transform.m_children.ToArray()) Kill(child.gameObject);
				foreach (Component c in go.m_components.ToArray())
				{
					if (c is Transform) c.m_destroyed = true;
					else Kill(c);
				}
				if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
			}
			else if (o is Transform t)
			{
				// Destroying a Transform takes its whole GameObject here, whereas Unity refuses to
				// destroy a Transform and reports an error.
				Kill(t.gameObject);
			}
			else if (o is Component c)
			{
				if (c is MonoBehaviour) Send(c, "OnDestroy");
				c.m_destroyed = true;
			}
			else
			{
				o.m_destroyed = true;
			}
		}

		internal static void Quit()
		{
			foreach (Component c in components.ToArray())
				if (!c.m_destroyed && c is MonoBehaviour) Send(c, "OnApplicationQuit");
		}

		internal static void Reset()
		{
			foreach (GameObject go in objects) go.m_destroyed = true;
			foreach (Component c in components) c.m_destroyed = true;
			objects.Clear();
			components.Clear();
			timed.Clear();
		}
	}
}
