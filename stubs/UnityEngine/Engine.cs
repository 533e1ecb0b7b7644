// A plain stand-in for the Unity engine (not Unity's code): the frame loop, timers, input, the
// orthographic camera and box contacts, with only the members that src/ calls and the host's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	/// <summary>The host's handle on the engine: it clears the scene and runs frames.</summary>
	public static class Engine {
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<GameObject> doomed = new List<GameObject>();
		internal static List<Timer> timers = new List<Timer>();
		internal static double now;
		/// <summary>
		/// Only the start of a contact is ever sent; Unity also sends Stay and Exit messages for
		/// triggers and collisions, which never come in this stub.
		/// </summary>
		static HashSet<(BoxCollider2D, BoxCollider2D)> contacts = new HashSet<(BoxCollider2D, BoxCollider2D)>();

		public static void Clear() {
			objects.Clear();
			doomed.Clear();
			timers.Clear();
			contacts.Clear();
			Physics2D.ignored.Clear();
			now = 0;
			Application.quit = false;
			Input.Release();
		}

		public static void Frame(float deltaTime) {
			Time.deltaTime = deltaTime;
			now += deltaTime;
			List<GameObject> live = Live().ToList();
			Wake(live);
			List<MonoBehaviour> all = live.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
			foreach (MonoBehaviour b in all.Where(Runs)) {
				if (!b.started) {
					b.started = true;
					Call(b, "Start", null);
				}
				if (Runs(b)) Call(b, "Update", null);
			}
			foreach (MonoBehaviour b in all.Where(Runs)) Call(b, "LateUpdate", null);
			foreach (Timer t in timers.Where(t => t.due <= now + 1e-4).ToList()) {
				if (timers.Contains(t)) t.Run();
			}
			Touch();
			Input.Release();
			foreach (GameObject g in doomed) {
				g.transform.parent?.children.Remove(g.transform);
				foreach (GameObject d in g.Tree()) {
					d.destroyed = true;
					objects.Remove(d);
				}
			}
			doomed.Clear();
		}

		internal static IEnumerable<GameObject> Live() => objects.Where(g => g.activeInHierarchy);

		static bool Runs(MonoBehaviour b) => b.enabled && b.gameObject.activeInHierarchy;

		internal static void Wake(IEnumerable<GameObject> gs) {
			foreach (MonoBehaviour b in gs.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList()) {
				if (!b.awake) {
					b.awake = true;
					Call(b, "Awake", null);
				}
			}
		}

		/// <summary>Calls a method by name; an exception is printed and the frame goes on, as in Unity.</summary>
		internal static object Call(MonoBehaviour b, string methodName, object value) {
			MethodInfo m = b.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			try {
				// A missing method just returns null here, whereas Unity's SendMessage by default
				// logs an error when no component has a receiver.
				return m?.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { value });
			} catch (TargetInvocationException e) {
				Console.Error.WriteLine(e.InnerException);
				return null;
			}
		}

		internal static IEnumerable<BoxCollider2D> Boxes() => Live().SelectMany(g => g.components.OfType<BoxCollider2D>()).Where(c => c.enabled);

		internal static bool Meet(BoxCollider2D a, Vector2 centre, Vector2 size) {
			Vector3 p = a.transform.position;
			return Math.Abs(p.x - centre.x) * 2 < a.size.x + size.x && Math.Abs(p.y - centre.y) * 2 < a.size.y + size.y;
		}

		/// <summary>Sends the contacts that begin this frame between boxes, one of them with a Rigidbody2D.</summary>
		static void Touch() {
			List<BoxCollider2D> boxes = Boxes().ToList();
			HashSet<(BoxCollider2D, BoxCollider2D)> touching = new HashSet<(BoxCollider2D, BoxCollider2D)>();
			for (int i = 0; i < boxes.Count; i++) {
				for (int j = i + 1; j < boxes.Count; j++) {
					BoxCollider2D a = boxes[i], b = boxes[j];
					if ((a.rigidbody2D == null && b.rigidbody2D == null) || Physics2D.ignored.Contains((a.gameObject.layer, b.gameObject.layer))
						|| !Meet(a, b.transform.position, b.size) || !touching.Add((a, b)) || contacts.Contains((a, b))) continue;
					if (a.isTrigger || b.isTrigger) {
						a.gameObject.SendMessage("OnTriggerEnter2D", b);
						b.gameObject.SendMessage("OnTriggerEnter2D", a);
					} else {
						a.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D { gameObject = b.gameObject });
						b.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D { gameObject = a.gameObject });
					}
				}
			}
			contacts = touching;
		}
	}

	/// <summary>An Invoke, InvokeRepeating or coroutine that waits for its time.</summary>
	class Timer {
		internal MonoBehaviour owner;
		internal string name;
		internal double due;
		float repeat;
		IEnumerator routine;

		internal Timer(MonoBehaviour owner, string name, float time, float repeat, IEnumerator routine) {
			this.owner = owner;
			this.name = name;
			this.repeat = repeat;
			this.routine = routine;
			due = Engine.now + time;
		}

		internal bool Invokes(MonoBehaviour b, string methodName) => owner == b && name == methodName && routine == null;

		internal void Run() {
			if (!owner) {
				Engine.timers.Remove(this);
			} else if (routine != null) {
				if (routine.MoveNext()) due = Engine.now + ((WaitForSeconds)routine.Current).seconds;
				else Engine.timers.Remove(this);
			} else {
				if (repeat > 0) due += repeat;
				else Engine.timers.Remove(this);
				Engine.Call(owner, name, null);
			}
		}
	}

	public static class Time {
		public static float deltaTime;
	}

	public enum KeyCode { None, Escape = 27, Home = 278 }

	/// <summary>The host presses the mouse at a screen point, or a key, for one frame.</summary>
	public static class Input {
		static bool mouse;
		static KeyCode key;
		public static Vector3 mousePosition;

		/// <summary>
		/// Only button 0 can read as pressed in this stub; Unity reports the other mouse buttons
		/// too.
		/// </summary>
		public static bool GetMouseButtonDown(int button) => mouse && button == 0;
		public static bool GetKeyDown(KeyCode k) => key == k;

		public static void Press(Vector3 screenPoint) {
			mousePosition = screenPoint;
			mouse = true;
		}

		public static void Press(KeyCode k) { key = k; }

		internal static void Release() {
			mouse = false;
			key = KeyCode.None;
		}
	}

	public static class Screen {
		/// <summary>
		/// Plain fields the host sets, unlike Unity, where Screen.width and height are read-only.
		/// </summary>
		public static int width = 480, height = 800;
	}

	/// <summary>An orthographic camera: orthographicSize is half the world height its rect shows.</summary>
	public class Camera : Behaviour {
		public float orthographicSize = 5;
		public Rect rect = new Rect(0, 0, 1, 1);

		public static Camera main => GameObject.FindWithTag("MainCamera")?.GetComponent<Camera>();

		float PixelsPerUnit => rect.height * Screen.height / (2 * orthographicSize);
		Vector3 Centre => new Vector3((rect.x + rect.width / 2) * Screen.width, (rect.y + rect.height / 2) * Screen.height, 0);

		public Vector3 ScreenToWorldPoint(Vector3 position) => transform.position + (position - Centre) * (1 / PixelsPerUnit);
		public Vector3 WorldToScreenPoint(Vector3 position) => (position - transform.position) * PixelsPerUnit + Centre;
	}

	public static class Physics2D {
		internal static HashSet<(int, int)> ignored = new HashSet<(int, int)>();

		public static void IgnoreLayerCollision(int layer1, int layer2) {
			ignored.Add((layer1, layer2));
			ignored.Add((layer2, layer1));
		}

		public static Collider2D OverlapPoint(Vector2 point, int layerMask) =>
			Engine.Boxes().FirstOrDefault(c => (layerMask >> c.gameObject.layer & 1) != 0 && Engine.Meet(c, point, new Vector2(0, 0)));
	}

	/// <summary>Layer names by index: Unity's built-in ones; the host adds the project's own.</summary>
	public struct LayerMask {
		public static string[] layers = new[] { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" }.Concat(new string[26]).ToArray();

		public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);
	}

	public class Collider2D : Behaviour {
		public bool isTrigger;
	}

	public class BoxCollider2D : Collider2D {
		public Vector2 size = new Vector2(1, 1);
	}

	public class Collision2D {
		public GameObject gameObject;
	}

	/// <summary>
	/// Nothing moves or falls in this stub: gravityScale is only stored and WakeUp does nothing,
	/// unlike Unity, where a Rigidbody2D is simulated with gravity and collisions.
	/// </summary>
	public class Rigidbody2D : Component {
		public float gravityScale;

		public void WakeUp() { }
	}
}
