// A plain stand-in for the Unity engine (not Unity's code): objects, components and behaviours,
// with only the members that src/ calls and the few that the host needs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public class Object {
		public virtual string name { get; set; }
		internal virtual bool gone => false;

		public static implicit operator bool(Object o) => o is not null && !o.gone;

		/// <summary>Copies the whole tree of the original, places it and wakes it.</summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			GameObject copy = source.Copy(null);
			copy.transform.position = position;
			Engine.Wake(copy.Tree());
			return original is Component c ? copy.components[source.components.IndexOf(c)] : copy;
		}

		/// <summary>Takes a game object and its children out at the end of the frame.</summary>
		public static void Destroy(Object o) {
			if (o is GameObject g) Engine.doomed.Add(g);
		}
	}

	public class GameObject : Object {
		internal List<Component> components = new List<Component>();
		internal bool active = true, destroyed;
		/// <summary>Set by the host on a prefab original: it never runs and is never found.</summary>
		public bool prefab;
		public string tag = "Untagged";
		public int layer;
		public Transform transform;
		internal override bool gone => destroyed;

		public GameObject(string name) {
			this.name = name;
			transform = new Transform { gameObject = this };
			Engine.objects.Add(this);
		}

		public bool activeInHierarchy => active && !prefab && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value) { active = value; }

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		public T AddComponent<T>() where T : Component, new() {
			T c = new T { gameObject = this };
			components.Add(c);
			return c;
		}

		public T[] GetComponentsInChildren<T>() => Tree().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

		/// <summary>Calls the method, public or not, on every behaviour of this object that has it.</summary>
		public void SendMessage(string methodName, object value = null) {
			foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList()) Engine.Call(b, methodName, value);
		}

		public static GameObject FindWithTag(string tag) => Engine.Live().FirstOrDefault(g => g.tag == tag);

		/// <summary>Finds a shown object by name, or by a path of names such as "piano/key12".</summary>
		public static GameObject Find(string path) {
			string[] names = path.Split('/');
			Transform t = Engine.Live().FirstOrDefault(g => g.name == names[0])?.transform;
			foreach (string n in names.Skip(1)) t = t?.FindChild(n);
			return t != null && t.gameObject.activeInHierarchy ? t.gameObject : null;
		}

		internal IEnumerable<GameObject> Tree() => transform.children.SelectMany(t => t.gameObject.Tree()).Prepend(this);

		internal GameObject Copy(Transform parent) {
			GameObject g = new GameObject(name) { tag = tag, layer = layer, active = active };
			g.transform.parent = parent;
			g.transform.localPosition = transform.localPosition;
			foreach (Component c in components) g.components.Add(c.Clone(g));
			foreach (Transform child in transform.children) child.gameObject.Copy(g.transform);
			return g;
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public string tag => gameObject.tag;
		public Camera camera => GetComponent<Camera>();
		public Rigidbody2D rigidbody2D => GetComponent<Rigidbody2D>();
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		internal override bool gone => gameObject.destroyed;

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

		internal Component Clone(GameObject owner) {
			Component c = (Component)MemberwiseClone();
			c.gameObject = owner;
			if (c is MonoBehaviour b) b.awake = b.started = false;
			return c;
		}
	}

	/// <summary>Positions by translation only; position is the world one, localPosition the parent's.</summary>
	public class Transform : Component {
		internal List<Transform> children = new List<Transform>();
		Transform mParent;
		public Vector3 localPosition;
		public Quaternion rotation;

		public Vector3 position {
			get => mParent == null ? localPosition : mParent.position + localPosition;
			set => localPosition = mParent == null ? value : value - mParent.position;
		}

		public Transform parent {
			get => mParent;
			set {
				Vector3 p = position;
				mParent?.children.Remove(this);
				mParent = value;
				value?.children.Add(this);
				position = p;
			}
		}

		public Transform FindChild(string n) => children.FirstOrDefault(t => t.name == n);

		public void Translate(float x, float y, float z) { localPosition += new Vector3(x, y, z); }
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool awake, started;

		public static void print(object message) { Console.WriteLine(message); }

		public void Invoke(string methodName, float time) { Engine.timers.Add(new Timer(this, methodName, time, 0, null)); }

		public void InvokeRepeating(string methodName, float time, float repeatRate) {
			Engine.timers.Add(new Timer(this, methodName, time, repeatRate, null));
		}

		public bool IsInvoking(string methodName) => Engine.timers.Any(t => t.Invokes(this, methodName));

		public void CancelInvoke(string methodName) { Engine.timers.RemoveAll(t => t.Invokes(this, methodName)); }

		/// <summary>Runs the coroutine to its first yield at once; the frames resume it.</summary>
		public void StartCoroutine(string methodName) {
			Timer t = new Timer(this, methodName, 0, 0, (System.Collections.IEnumerator)Engine.Call(this, methodName, null));
			Engine.timers.Add(t);
			t.Run();
		}
	}

	public class RequireComponent : Attribute {
		public RequireComponent(Type type) { }
	}

	public class AddComponentMenu : Attribute {
		public AddComponentMenu(string menuName) { }
	}

	public class ExecuteInEditMode : Attribute { }
}
