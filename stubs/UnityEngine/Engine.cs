// Engine stand-in: the plain player loop a host steps frame by frame (messages in Unity's order,
// coroutines, deferred destroys, level loads). It does none of the game's work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal class LevelLoad
		{
			public string name;
			public bool additive;
			public AsyncOperation operation;
		}

		// The frame time of one host step, in seconds of unscaled time.
		public static float frameTime = 0.02f;

		internal static bool buildingAsset;
		internal static List<Object> pendingDestroy = new List<Object>();
		internal static List<LevelLoad> levelLoads = new List<LevelLoad>();
		static List<GameObject> objects = new List<GameObject>();
		static Dictionary<string, System.Action> levels = new Dictionary<string, System.Action>();
		static Dictionary<string, int> levelIndices = new Dictionary<string, int>();
		static Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		static float fixedAccumulator;

		// Registers what a level holds: the builder runs when the level is loaded, in place of a scene.
		public static void SetLevel(string level, System.Action build)
		{
			levels[level] = build;
		}

		// Starts the first level as a player does: no unload and no OnLevelWasLoaded.
		public static void StartLevel(string level)
		{
			Application.loadedLevelName = level;
			Application.loadedLevel = LevelIndex(level);
			BuildLevel(level);
		}

		// Destroys every object and resets time, input, GUI and settings, for a fresh run.
		public static void Reset()
		{
			foreach (GameObject go in objects)
			{
				go.destroyed = true;
				foreach (Component c in go.components)
				{
					c.destroyed = true;
				}
			}
			objects.Clear();
			pendingDestroy.Clear();
			levelLoads.Clear();
			levels.Clear();
			levelIndices.Clear();
			fixedAccumulator = 0f;
			Time.Reset();
			Input.Reset();
			GUI.Reset();
			PlayerPrefs.DeleteAll();
			Physics.Reset();
			Random.seed = 0;
			Application.Reset();
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames; i++)
			{
				Step();
			}
		}

		public static void Step()
		{
			Time.BeginFrame(frameTime);
			Input.BeginFrame();
			RunStarts();
			if (Time.timeScale > 0f)
			{
				// The whole frame time goes into the fixed steps with no cap, while Unity limits
				// it to Time.maximumDeltaTime, so a long frame runs fewer fixed updates there.
				fixedAccumulator += frameTime * Time.timeScale;
				while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
				{
					fixedAccumulator -= Time.fixedDeltaTime;
					Time.inFixedStep = true;
					Broadcast("FixedUpdate", null);
					Physics.Step();
					Time.inFixedStep = false;
					RunStarts();
				}
			}
			RunStarts();
			Broadcast("Update", null);
			RunCoroutines();
			// OnAnimatorIK goes once per frame, with layer 0, to each behaviour on an object with
			// an Animator, while Unity calls it only for layers whose IK pass is on, once per such
			// layer.
			foreach (MonoBehaviour b in Behaviours().Where(b => b.gameObject.GetComponent<Animator>() != null).ToList())
			{
				if (b.enabled && b.started && !b.destroyed)
				{
					Call(b, "OnAnimatorIK", 0, true);
				}
			}
			Broadcast("LateUpdate", null);
			GUI.BeginFrame();
			// OnGUI is called once per frame here, while Unity calls it at least twice per frame,
			// once for each GUI event such as layout, repaint and input.
			Broadcast("OnGUI", null);
			GUI.EndFrame();
			ProcessDestroys();
			ProcessLevelLoads();
			objects.RemoveAll(g => g.destroyed);
		}

		internal static void Register(GameObject go)
		{
			objects.Add(go);
		}

		internal static IEnumerable<GameObject> LiveObjects()
		{
			return objects.Where(g => !g.destroyed).ToList();
		}

		static IEnumerable<MonoBehaviour> Behaviours()
		{
			foreach (GameObject go in LiveObjects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
				{
					yield return b;
				}
			}
		}

		static void Broadcast(string message, object arg)
		{
			foreach (MonoBehaviour b in Behaviours().ToList())
			{
				if (b.enabled && b.started && !b.destroyed && b.gameObject.activeInHierarchy)
				{
					Call(b, message, arg, true);
				}
			}
		}

		static void RunStarts()
		{
			bool any = true;
			while (any)
			{
				any = false;
				foreach (MonoBehaviour b in Behaviours().ToList())
				{
					if (b.awoken && !b.started && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy)
					{
						b.started = true;
						any = true;
						Call(b, "Start", null, true);
					}
				}
			}
		}

		internal static void Activate(GameObject go)
		{
			if (go.destroyed || !go.activeInHierarchy)
			{
				return;
			}
			foreach (Component c in go.components.ToList())
			{
				if (!go.activeInHierarchy)
				{
					return;
				}
				Wake(c);
			}
			foreach (Transform child in go.transform.children.ToList())
			{
				Activate(child.gameObject);
			}
		}

		internal static void Wake(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null || b.destroyed)
			{
				return;
			}
			if (!b.awoken)
			{
				b.awoken = true;
				Call(b, "Awake", null, true);
			}
			if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy)
			{
				Call(b, "OnEnable", null, true);
			}
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
			{
				b.StopAllCoroutines();
				if (b.awoken && b.enabled)
				{
					Call(b, "OnDisable", null, true);
				}
			}
			foreach (Transform child in go.transform.children.ToList())
			{
				if (child.gameObject.activeSelf)
				{
					Deactivate(child.gameObject);
				}
			}
		}

		// Calls a message on one behaviour, as Unity does: private or public, with or without its argument.
		// An exception is logged and the loop goes on.
		internal static bool Call(MonoBehaviour b, string name, object arg, bool logExceptions)
		{
			MethodInfo m = FindMethod(b.GetType(), name);
			if (m == null)
			{
				return false;
			}
			try
			{
				object result = m.Invoke(b, m.GetParameters().Length == 0 ? null : new object[] { arg });
				if (result is IEnumerator && !b.destroyed)
				{
					b.StartCoroutine((IEnumerator)result);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		static MethodInfo FindMethod(Type type, string name)
		{
			Dictionary<string, MethodInfo> cache;
			if (!methods.TryGetValue(type, out cache))
			{
				cache = new Dictionary<string, MethodInfo>();
				methods[type] = cache;
			}
			MethodInfo found;
			if (!cache.TryGetValue(name, out found))
			{
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				{
					found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
				}
				cache[name] = found;
			}
			return found;
		}

		internal static void Advance(Coroutine c)
		{
			while (!c.done)
			{
				if (c.owner.destroyed)
				{
					c.done = true;
					break;
				}
				IEnumerator top = c.stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					c.done = true;
					break;
				}
				if (!moved)
				{
					c.stack.Pop();
					if (c.stack.Count == 0)
					{
						c.done = true;
					}
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator)
				{
					c.stack.Push((IEnumerator)current);
					continue;
				}
				WaitForSeconds wait = current as WaitForSeconds;
				if (wait != null)
				{
					wait.until = Time.time + wait.seconds;
				}
				c.waitingFor = current;
				c.resumeFrame = Time.frameCount + 1;
				return;
			}
			c.owner.coroutines.Remove(c);
		}

		static void RunCoroutines()
		{
			foreach (MonoBehaviour b in Behaviours().ToList())
			{
				foreach (Coroutine c in b.coroutines.ToList())
				{
					if (c.done || Time.frameCount < c.resumeFrame)
					{
						continue;
					}
					// WaitForFixedUpdate and WaitForEndOfFrame have no case here, so they resume
					// like yield null after the next frame's Update, while Unity resumes them
					// after the next physics step and at the end of the current frame.
					object w = c.waitingFor;
					if (w is WaitForSeconds && Time.time < ((WaitForSeconds)w).until)
					{
						continue;
					}
					if (w is Coroutine && !((Coroutine)w).done)
					{
						continue;
					}
					if (w is AsyncOperation && !((AsyncOperation)w).isDone)
					{
						continue;
					}
					Advance(c);
				}
			}
		}

		static void ProcessDestroys()
		{
			foreach (Object o in pendingDestroy.ToList())
			{
				if (o.destroyed)
				{
					pendingDestroy.Remove(o);
				}
				else if (Time.time >= o.destroyAt)
				{
					pendingDestroy.Remove(o);
					o.DestroyNow();
				}
			}
		}

		static void ProcessLevelLoads()
		{
			while (levelLoads.Count > 0)
			{
				LevelLoad load = levelLoads[0];
				levelLoads.RemoveAt(0);
				if (!load.additive)
				{
					foreach (GameObject go in LiveObjects().Where(g => g.transform.parent == null && !g.keepOnLoad))
					{
						go.DestroyNow();
					}
					Application.loadedLevelName = load.name;
					Application.loadedLevel = LevelIndex(load.name);
				}
				BuildLevel(load.name);
				if (load.operation != null)
				{
					load.operation.isDone = true;
					load.operation.progress = 1f;
				}
				if (!load.additive)
				{
					foreach (MonoBehaviour b in Behaviours().ToList())
					{
						if (b.enabled && !b.destroyed)
						{
							Call(b, "OnLevelWasLoaded", Application.loadedLevel, true);
						}
					}
				}
			}
		}

		static int LevelIndex(string level)
		{
			int index;
			if (!levelIndices.TryGetValue(level, out index))
			{
				index = levelIndices.Count;
				levelIndices[level] = index;
			}
			return index;
		}

		static void BuildLevel(string level)
		{
			System.Action build;
			if (levels.TryGetValue(level, out build))
			{
				build();
			}
		}
	}
}
