// Stand-in for the game engine's API (not the engine): GameObject, with its components, activation, tags,
// layers, Find calls and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Tags are free strings with no defined set here, and activation is a flag walked up the
	/// parent chain.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeField = true;
		internal bool keepOnLoad;
		internal bool prefab;
		internal string sceneName;
		Transform transformField;
		string tagField = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			sceneName = Engine.CurrentSceneName;
			transformField = new Transform();
			transformField.gameObjectField = this;
			this.components.Add(transformField);
			Engine.Register(this);
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return transformField; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is accepted as a tag in this stub, while Unity throws when a tag that is not
		/// defined in the project is assigned.
		/// </summary>
		public string tag { get { return tagField; } set { tagField = value; } }
		public int layer { get; set; }
		public bool activeSelf { get { return activeField; } }
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transformField; t != null; t = t.parent)
					if (!t.gameObject.activeField) return false;
				return !destroyed;
			}
		}
		internal bool IsPrefab { get { return transformField.root.gameObject.prefab; } }

		public void SetActive(bool value)
		{
			if (value == activeField || destroyed) return;
			bool before = activeInHierarchy;
			activeField = value;
			Engine.ActivationChanged(this, before);
		}

		/// <summary>
		/// A tag that is not defined simply gives false here, whereas Unity logs an error for it.
		/// </summary>
		public bool CompareTag(string tag) { return tagField == tag; }

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			Component c = Engine.CreateComponent(type);
			c.gameObjectField = this;
			components.Add(c);
			Engine.ComponentAdded(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(string type)
		{
			foreach (Component c in components) if (!c.destroyed && c.GetType().Name == type) return c;
			return null;
		}
		public T[] GetComponents<T>() { return Engine.Typed<T>(typeof(T), Collect(typeof(T), false, true, false)); }
		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			List<Component> all = Collect(type, true, includeInactive, true);
			return all.Count > 0 ? all[0] : null;
		}
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T), false); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Engine.Typed<T>(typeof(T), Collect(typeof(T), true, includeInactive, false)); }
		// Depth-first, this object first; children only when asked, inactive ones only when includeInactive.
		internal List<Component> Collect(Type type, bool children, bool includeInactive, bool firstOnly)
		{
			List<Component> found = new List<Component>();
			CollectInto(found, type, children, includeInactive, firstOnly);
			return found;
		}
		void CollectInto(List<Component> found, Type type, bool children, bool includeInactive, bool firstOnly)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in components)
			{
				if (c.destroyed || !type.IsInstanceOfType(c)) continue;
				found.Add(c);
				if (firstOnly) return;
			}
			if (!children) return;
			foreach (Transform child in transformField.children.ToArray())
			{
				child.gameObject.CollectInto(found, type, true, includeInactive, firstOnly);
				if (firstOnly && found.Count > 0) return;
			}
		}

		public void SendMessage(string methodName) { Engine.Send(this, methodName, Engine.NoArg, SendMessageOptions.RequireReceiver, 0); }
		public void SendMessage(string methodName, object value) { Engine.Send(this, methodName, value, SendMessageOptions.RequireReceiver, 0); }
		public void SendMessage(string methodName, SendMessageOptions options) { Engine.Send(this, methodName, Engine.NoArg, options, 0); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { Engine.Send(this, methodName, value, options, 0); }
		public void BroadcastMessage(string methodName) { Engine.Send(this, methodName, Engine.NoArg, SendMessageOptions.RequireReceiver, 1); }
		public void BroadcastMessage(string methodName, object value) { Engine.Send(this, methodName, value, SendMessageOptions.RequireReceiver, 1); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { Engine.Send(this, methodName, Engine.NoArg, options, 1); }
		public void BroadcastMessage(string methodName, object value, SendMessageOptions options) { Engine.Send(this, methodName, value, options, 1); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { Engine.Send(this, methodName, Engine.NoArg, options, -1); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { Engine.Send(this, methodName, value, options, -1); }

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.Trim('/').Split('/');
				foreach (GameObject go in Engine.LiveObjects())
				{
					if (go.transform.parent != null || go.name != parts[0]) continue;
					Transform t = go.transform.Find(string.Join("/", parts, 1, parts.Length - 1));
					if (parts.Length == 1) t = go.transform;
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			foreach (GameObject go in Engine.LiveObjects()) if (go.name == name) return go;
			return null;
		}
		/// <summary>
		/// A tag that is not defined gives null in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject FindWithTag(string tag)
		{
			foreach (GameObject go in Engine.LiveObjects()) if (go.CompareTag(tag)) return go;
			return null;
		}
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in Engine.LiveObjects()) if (go.CompareTag(tag)) found.Add(go);
			return found.ToArray();
		}
	}
}
