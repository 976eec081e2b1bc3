// Stand-in for the Unity engine (UnityEngine), which can't run here: what the scripts and the host
// call, and the engine's own side (Engine). No renderer, physics simulation or sound. A Transform
// turns about y only; its position is relative to its parent's, whose rotation and scale don't apply.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static readonly MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		public virtual string name { get; set; }

		/// <summary>
		/// Copies the object with its children and components; references inside the copy, also in
		/// nested serializable classes, point into the copy.
		/// </summary>
		public static GameObject Instantiate(GameObject original)
		{
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy = Copy(original, null, map);
			copy.name += "(Clone)";
			foreach (Component c in map.Values.OfType<MonoBehaviour>().ToList())
			{
				Fields(c, c.GetType(), map);
			}
			Engine.Wake(copy);
			return copy;
		}

		static GameObject Copy(GameObject source, Transform parent, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(source.name) { tag = source.tag, activeSelf = source.activeSelf };
			go.transform.parent = parent;
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localScale = source.transform.localScale;
			go.transform.eulerAngles = source.transform.eulerAngles;
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (Component c in source.components.Where(c => !(c is Transform)))
			{
				Component k = (Component)clone.Invoke(c, null);
				k.gameObject = go;
				go.components.Add(k);
				map[c] = k;
				if (k is MonoBehaviour b)
				{
					b.awoken = b.started = false;
				}
			}
			foreach (Transform child in source.transform.children)
			{
				Copy(child.gameObject, go.transform, map);
			}
			return go;
		}

		static void Fields(object o, Type t, Dictionary<object, object> map)
		{
			for (; t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					f.SetValue(o, Remap(f.GetValue(o), map));
				}
			}
		}

		static object Remap(object value, Dictionary<object, object> map)
		{
			if (value == null || value is string || value.GetType().IsValueType)
			{
				return value;
			}
			if (map.TryGetValue(value, out object mapped))
			{
				return mapped;
			}
			Type t = value.GetType();
			if (value is Object || !t.IsSerializable || t.Assembly == typeof(object).Assembly)
			{
				return value;
			}
			object plain = clone.Invoke(value, null);
			map[value] = plain;
			Fields(plain, t, map);
			return plain;
		}

		public static T FindObjectOfType<T>() => Engine.Components<T>().FirstOrDefault();
	}

	public class GameObject : Object
	{
		public string tag = "Untagged";
		public Transform transform;
		public readonly List<Component> components = new();

		public bool activeSelf { get; internal set; } = true;

		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.roots.Add(this);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T { gameObject = this };
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		public bool CompareTag(string t) => tag == t;

		public void SetActive(bool value)
		{
			bool was = activeInHierarchy;
			activeSelf = value;
			if (was != activeInHierarchy)
			{
				if (value)
				{
					Engine.Wake(this);
				}
				else
				{
					Engine.Disable(this);
				}
			}
		}

		/// <summary>
		/// A method that no script has is skipped silently here; Unity by default logs an error
		/// that the message has no receiver.
		/// </summary>
		public void SendMessage(string method, object value)
		{
			foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
			{
				b.Call(method, value);
			}
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;

		public Transform transform => gameObject.transform;

		public override string name { get => gameObject.name; set => gameObject.name = value; }

		public T GetComponent<T>() => gameObject.GetComponent<T>();

		public bool CompareTag(string t) => gameObject.CompareTag(t);
	}

	public class Transform : Component, IEnumerable
	{
		Transform parentTransform;
		internal readonly List<Transform> children = new();
		Vector3 angles;

		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public Vector3 position
		{
			get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
			set => localPosition = parentTransform == null ? value : value - parentTransform.position;
		}

		public Vector3 eulerAngles
		{
			get => angles;
			// Only y is wrapped into 0 to 360 here, so -90 gives 270, while x and z stay as given.
			// Unity returns all three angles in that range.
			set => angles = new Vector3(value.x, (value.y % 360 + 360) % 360, value.z);
		}

		public Vector3 up => new Vector3(0, 1, 0);

		public Vector3 forward => new Vector3((float)Math.Sin(angles.y * Math.PI / 180), 0, (float)Math.Cos(angles.y * Math.PI / 180));

		/// <summary>
		/// Keeps the world position; a Transform without a parent is a root of the scene.
		/// </summary>
		public Transform parent
		{
			get => parentTransform;
			set
			{
				Vector3 p = position;
				if (parentTransform == null)
				{
					Engine.roots.Remove(gameObject);
				}
				else
				{
					parentTransform.children.Remove(this);
				}
				parentTransform = value;
				if (value == null)
				{
					Engine.roots.Add(gameObject);
				}
				else
				{
					value.children.Add(this);
				}
				position = p;
			}
		}

		public int childCount => children.Count;

		public Transform GetChild(int index) => children[index];

		public IEnumerator GetEnumerator() => children.GetEnumerator();
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;

		public bool enabled
		{
			get => isEnabled;
			set
			{
				bool changed = isEnabled != value;
				isEnabled = value;
				if (changed && this is MonoBehaviour b && b.awoken && gameObject.activeInHierarchy)
				{
					b.Call(value ? "OnEnable" : "OnDisable");
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;

		internal void Call(string method, object value = null)
		{
			MethodInfo m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			m?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : new[] { value }, null);
		}

		public void StartCoroutine(IEnumerator routine) => Engine.Run(this, routine);

		public void Invoke(string method, float time) => Engine.invokes.Add((this, method, Time.time + time));
	}

	/// <summary>
	/// The engine's own side: the objects of the loaded scene, and a frame loop of 60 frames a
	/// second that sends Start, Update and LateUpdate, then runs Invoke and coroutines on scaled time.
	/// </summary>
	public static class Engine
	{
		public static readonly List<GameObject> roots = new();
		internal static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
		static readonly List<Routine> routines = new();
		static int frame;

		class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator steps;
			public float until;
			public int frame;
		}

		static IEnumerable<GameObject> Tree(GameObject go) => new[] { go }.Concat(go.transform.children.Where(c => c.gameObject.activeSelf).SelectMany(c => Tree(c.gameObject)));

		static List<MonoBehaviour> Scripts(GameObject go) => Tree(go).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

		public static IEnumerable<T> Components<T>() => roots.Where(g => g.activeSelf).ToList().SelectMany(g => Tree(g)).SelectMany(g => g.components.OfType<T>());

		internal static void Wake(GameObject go)
		{
			foreach (MonoBehaviour b in Scripts(go))
			{
				if (b.gameObject.activeInHierarchy)
				{
					if (!b.awoken)
					{
						b.awoken = true;
						b.Call("Awake");
					}
					if (b.enabled)
					{
						b.Call("OnEnable");
					}
				}
			}
		}

		internal static void Disable(GameObject go)
		{
			foreach (MonoBehaviour b in Scripts(go).Where(b => b.awoken && b.enabled))
			{
				b.Call("OnDisable");
			}
			routines.RemoveAll(r => !r.owner.gameObject.activeInHierarchy);
		}

		internal static void Load(Action build)
		{
			roots.Clear();
			invokes.Clear();
			routines.Clear();
			build();
			foreach (GameObject go in roots.Where(g => g.activeSelf).ToList())
			{
				Wake(go);
			}
		}

		internal static void Run(MonoBehaviour owner, IEnumerator steps)
		{
			Routine r = new Routine { owner = owner, steps = steps };
			routines.Add(r);
			Step(r);
		}

		static void Step(Routine r)
		{
			if (r.steps.MoveNext())
			{
				r.until = Time.time + (r.steps.Current is WaitForSeconds w ? w.seconds : 0);
				r.frame = frame;
			}
			else
			{
				routines.Remove(r);
			}
		}

		public static void Frame()
		{
			SceneManagement.SceneManager.LoadPending();
			Input.NextFrame();
			frame++;
			Time.deltaTime = Time.timeScale / 60;
			Time.time += Time.deltaTime;

			List<MonoBehaviour> all = Components<MonoBehaviour>().ToList();
			foreach (MonoBehaviour b in all.Where(b => b.enabled && !b.started && b.gameObject.activeInHierarchy))
			{
				b.started = true;
				b.Call("Start");
			}
			foreach (string message in new[] { "Update", "LateUpdate" })
			{
				foreach (MonoBehaviour b in all.Where(b => b.enabled && b.started && b.gameObject.activeInHierarchy))
				{
					b.Call(message);
				}
			}
			foreach (var i in invokes.Where(i => i.time <= Time.time).ToList())
			{
				invokes.Remove(i);
				i.owner.Call(i.method);
			}
			// A coroutine stopped by an earlier one in this frame does not go on.
			foreach (Routine r in routines.Where(r => r.frame < frame && r.until <= Time.time).ToList().Where(routines.Contains))
			{
				Step(r);
			}
		}
	}

	public record struct Vector3(float x, float y, float z)
	{
		public float this[int i] => i == 0 ? x : i == 1 ? y : z;

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

		public static Vector3 operator -(Vector3 a, Vector3 b) => a + -b;

		public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);

		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

		public static float Distance(Vector3 a, Vector3 b)
		{
			Vector3 d = a - b;
			return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
		}

		public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
		{
			float d = Distance(current, target);
			return d <= maxDistanceDelta ? target : current + (target - current) * (maxDistanceDelta / d);
		}

		public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
	}

	public record struct Color(float r, float g, float b)
	{
		public static Color green => new Color(0, 1, 0);
		public static Color red => new Color(1, 0, 0);
		public static Color yellow => new Color(1, 0.92f, 0.016f);
		public static Color gray => new Color(0.5f, 0.5f, 0.5f);
	}

	public class Material : Object
	{
		public Color color;

		/// <summary>
		/// The property name is ignored here and color is always set. In Unity SetColor writes the
		/// named shader property.
		/// </summary>
		public void SetColor(string property, Color value) => color = value;
	}

	public class Sprite : Object { }

	public class AudioClip : Object { }

	public class Collider : Component { }

	public class Animator : Component
	{
		/// <summary>
		/// Does nothing here; in Unity Rebind rebinds the animated properties and resets the
		/// Animator.
		/// </summary>
		public void Rebind() { }
	}

	public class Rigidbody : Component
	{
		public bool isKinematic;
		public float drag;
	}

	/// <summary>
	/// No renderer: Play only marks the system as playing.
	/// </summary>
	public class ParticleSystem : Component
	{
		public bool isPlaying;

		public void Play() => isPlaying = true;
	}

	/// <summary>
	/// No sound device: PlayOneShot only notes the clip.
	/// </summary>
	public class AudioSource : Component
	{
		public float volume = 1;
		public AudioClip lastOneShot;

		public void PlayOneShot(AudioClip clip) => lastOneShot = clip;
	}

	public static class AudioListener
	{
		public static float volume = 1;
	}

	public class HideInInspectorAttribute : Attribute { }

	public class WaitForSeconds
	{
		public readonly float seconds;

		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}

	public struct ContactPoint
	{
		public Vector3 point;
	}

	public class Collision
	{
		public GameObject gameObject;
		public ContactPoint[] contacts;
	}

	public struct RaycastHit
	{
		public Collider collider;
		public float distance;
	}

	public static class Physics
	{
		/// <summary>
		/// Casts the ray against each active Collider, taken as a box centred on its transform's
		/// position and as large as its scale; a ray that starts inside a box does not hit it.
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default;
			foreach (Collider c in Engine.Components<Collider>())
			{
				float enter = float.MinValue;
				float exit = float.MaxValue;
				for (int i = 0; i < 3; i++)
				{
					float min = c.transform.position[i] - c.transform.localScale[i] / 2 - origin[i];
					float max = min + c.transform.localScale[i];
					if (direction[i] != 0)
					{
						enter = Math.Max(enter, Math.Min(min / direction[i], max / direction[i]));
						exit = Math.Min(exit, Math.Max(min / direction[i], max / direction[i]));
					}
					else if (min > 0 || max < 0)
					{
						exit = -1;
					}
				}
				if (enter >= 0 && enter <= exit && enter <= maxDistance && (hitInfo.collider == null || enter < hitInfo.distance))
				{
					hitInfo = new RaycastHit { collider = c, distance = enter };
				}
			}
			return hitInfo.collider != null;
		}
	}

	public enum KeyCode { A, D, P, LeftArrow, RightArrow, UpArrow, DownArrow, LeftShift }

	/// <summary>
	/// A key pressed or released through Press and Release counts from the next frame on.
	/// </summary>
	public static class Input
	{
		static HashSet<KeyCode> held = new();
		static HashSet<KeyCode> before = new();
		static readonly HashSet<KeyCode> next = new();

		public static bool GetKey(KeyCode key) => held.Contains(key);

		public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !before.Contains(key);

		public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && before.Contains(key);

		public static void Press(KeyCode key) => next.Add(key);

		public static void Release(KeyCode key) => next.Remove(key);

		internal static void NextFrame()
		{
			before = held;
			held = new HashSet<KeyCode>(next);
		}
	}

	public static class Time
	{
		public static float timeScale = 1;
		public static float deltaTime;
		public static float time;
	}

	public static class Application
	{
		/// <summary>
		/// Ignored here, since each frame is always a sixtieth of a second of unscaled time. Unity
		/// tries to render at this rate.
		/// </summary>
		public static int targetFrameRate;
	}

	public static class RenderSettings
	{
		public static Material skybox;
	}

	/// <summary>
	/// No renderer: the screenshot is a blank placeholder file of that name.
	/// </summary>
	public static class ScreenCapture
	{
		public static void CaptureScreenshot(string filename) => File.WriteAllBytes(filename, new byte[0]);
	}

	/// <summary>
	/// Kept in the file PlayerPrefs.txt of the working folder, a key=value a line, so that progress
	/// lasts between runs.
	/// </summary>
	public static class PlayerPrefs
	{
		const string path = "PlayerPrefs.txt";
		static Dictionary<string, int> values;

		public static Dictionary<string, int> All => values ??= File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1])) : new();

		public static int GetInt(string key) => All.GetValueOrDefault(key);

		/// <summary>
		/// Writes the file on every call. Unity keeps changes in memory until PlayerPrefs.Save or
		/// the game quits.
		/// </summary>
		public static void SetInt(string key, int value)
		{
			All[key] = value;
			File.WriteAllLines(path, values.Select(p => p.Key + "=" + p.Value));
		}

		public static void DeleteAll()
		{
			values = new();
			File.Delete(path);
		}
	}

	public static class Debug
	{
		/// <summary>
		/// Writes to standard output, so the message appears among the command replies.
		/// </summary>
		public static void Log(object message) => Console.WriteLine(message);

		public static void LogError(object message) => Console.Error.WriteLine(message);

		/// <summary>
		/// Draws nothing here; Unity draws the line in the Scene view.
		/// </summary>
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name;
	}

	/// <summary>
	/// Loads a scene registered by name at the start of the next frame, or of the one after for an
	/// asynchronous load; the old scene's objects go.
	/// </summary>
	public static class SceneManager
	{
		public static readonly Dictionary<string, Action> scenes = new();
		static string active;
		static string pending;
		static int frames;

		public static Scene GetActiveScene() => new Scene { name = active };

		public static void LoadScene(string sceneName) => (pending, frames) = (sceneName, 0);

		public static void LoadSceneAsync(string sceneName) => (pending, frames) = (sceneName, 1);

		internal static void LoadPending()
		{
			if (pending != null && frames-- == 0)
			{
				active = pending;
				pending = null;
				Engine.Load(scenes[active]);
			}
		}
	}
}
