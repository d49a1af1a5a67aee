// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Transform, Behaviour, MonoBehaviour.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Copies with MemberwiseClone, so every field is copied, serialized or not, and any list or
	/// object a field refers to is shared with the original. Unity's Instantiate copies only
	/// serialized fields, giving serialized lists their own copies, and leaves the other fields as
	/// a new instance has them.
	/// </summary>
	public enum Space { World, Self }

	public class Object
	{
		string _name = "";
		public virtual string name { get { return _name; } set { _name = value; } }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		internal virtual Object Copy() { return (Object)MemberwiseClone(); }

		public static Object Instantiate(Object original)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is GameObject go) return GameObject.Copy(go, null);
			if (original is Component c)
			{
				GameObject copy = GameObject.Copy(c.gameObject, null);
				return copy.components[c.gameObject.components.IndexOf(c)];
			}
			Object o = original.Copy();
			o.name = original.name + "(Clone)";
			return o;
		}
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> scene = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		readonly Transform _transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			_transform = new Transform();
			_transform.go = this;
			components.Add(_transform);
			scene.Add(this);
		}

		public Transform transform { get { return _transform; } }
		public GameObject gameObject { get { return this; } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		public T GetComponent<T>() where T : Component
		{
			foreach (Component c in components)
				if (c is T t) return t;
			return null;
		}

		public T AddComponent<T>() where T : Component
		{
			T c = (T)Activator.CreateInstance(typeof(T), true);
			Attach(c);
			return c;
		}

		void Attach(Component c)
		{
			c.go = this;
			components.Add(c);
			c.OnAttached();
			// Only Awake is called here. When a component is added to an active object, Unity also
			// calls OnEnable right after Awake, and this stub never does.
			if (c is MonoBehaviour mb) Magic.Call(mb, "Awake");
		}

		// Instantiate: a new scene object with copies of the components and children; Awake on the copies.
		internal static GameObject Copy(GameObject original, Transform parent)
		{
			GameObject go = new GameObject(parent == null ? original.name + "(Clone)" : original.name);
			Transform from = original.transform, to = go.transform;
			if (parent == null) { to.localPosition = from.position; to.localRotation = from.rotation; to.localScale = from.lossyScale; }
			else { to.SetLocal(parent, from.localPosition, from.localRotation, from.localScale); }
			foreach (Component c in original.components)
			{
				if (c is Transform) continue;
				Component copy = (Component)c.Copy();
				if (copy is MonoBehaviour mb) mb.started = false;
				go.Attach(copy);
			}
			foreach (Transform child in from.children.ToArray()) Copy(child.gameObject, to);
			return go;
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public Collider collider { get { return go.collider; } }
		public Renderer renderer { get { return go.renderer; } }
		public Camera camera { get { return go.camera; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public T GetComponent<T>() where T : Component { return go.GetComponent<T>(); }
		internal virtual void OnAttached() { }
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// In this stub this is a plain flag, so changing it calls neither OnEnable nor OnDisable,
		/// unlike Unity.
		/// </summary>
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool started;
	}

	public sealed class Transform : Component
	{
		Vector3 _lp, _ls = Vector3.one;
		Quaternion _lr = Quaternion.identity;
		Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get { return _lp; } set { _lp = value; } }
		public Quaternion localRotation { get { return _lr; } set { _lr = value; } }
		public Vector3 localScale { get { return _ls; } set { _ls = value; } }

		// Setting the parent keeps the world position, rotation and scale.
		public Transform parent
		{
			get { return _parent; }
			set
			{
				Vector3 p = position, s = lossyScale;
				Quaternion r = rotation;
				if (_parent != null) _parent.children.Remove(this);
				_parent = value;
				if (_parent != null) _parent.children.Add(this);
				position = p;
				rotation = r;
				localScale = _parent == null ? s : Div(s, _parent.lossyScale);
			}
		}

		internal void SetLocal(Transform p, Vector3 lp, Quaternion lr, Vector3 ls)
		{
			_parent = p;
			p.children.Add(this);
			_lp = lp; _lr = lr; _ls = ls;
		}

		public Vector3 position
		{
			get { return _parent == null ? _lp : _parent.TransformPoint(_lp); }
			set { _lp = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return _parent == null ? _lr : _parent.rotation * _lr; }
			set { _lr = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}
		public Vector3 lossyScale { get { return _parent == null ? _ls : Vector3.Scale(_parent.lossyScale, _ls); } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 r = _lp + _lr * Vector3.Scale(_ls, p);
			return _parent == null ? r : _parent.TransformPoint(r);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 l = _parent == null ? p : _parent.InverseTransformPoint(p);
			return Div(Quaternion.Inverse(_lr) * (l - _lp), _ls);
		}
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

		public void Translate(Vector3 translation) { position += TransformDirection(translation); }
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
		public void Translate(Vector3 translation, Space relativeTo) { position += relativeTo == Space.World ? translation : TransformDirection(translation); }
		// Along relativeTo's axes; along the world's where it is null.
		public void Translate(float x, float y, float z, Transform relativeTo) { position += relativeTo == null ? new Vector3(x, y, z) : relativeTo.TransformDirection(new Vector3(x, y, z)); }

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		static float Div(float a, float b) { return b == 0 ? 0 : a / b; }
		static Vector3 Div(Vector3 a, Vector3 b) { return new Vector3(Div(a.x, b.x), Div(a.y, b.y), Div(a.z, b.z)); }
	}

	// Finds the magic methods (Awake, Start, Update, OnGUI, OnApplicationQuit), private ones too; logs what they throw.
	internal static class Magic
	{
		static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

		internal static void Call(MonoBehaviour b, string name)
		{
			Type type = b.GetType();
			if (!cache.TryGetValue((type, name), out MethodInfo m))
			{
				for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				cache[(type, name)] = m;
			}
			if (m == null) return;
			try { m.Invoke(b, null); }
			catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
		}
	}
}
