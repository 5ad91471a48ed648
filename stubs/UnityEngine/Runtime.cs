// Engine stand-in: Time, Input, Screen, Application, Debug, PlayerPrefs and the script attributes.
// Time is simulated by the host's steps, so runs repeat exactly; input is what the host sets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		static float gameTime;
		static float frameDelta;
		internal static bool inFixedStep;

		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;
		/// <summary>
		/// Advances by the host's step in BeginFrame rather than by wall-clock time as in Unity,
		/// and timeScale does not affect it.
		/// </summary>
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }

		public static float time
		{
			get { return gameTime; }
		}

		public static float deltaTime
		{
			get { return inFixedStep ? fixedDeltaTime : frameDelta; }
		}

		/// <summary>
		/// Returns the same value as time in this stub; in Unity, fixedTime is the start of the
		/// latest fixed step, so it can lag time during Update.
		/// </summary>
		public static float fixedTime
		{
			get { return gameTime; }
		}

		internal static void BeginFrame(float dt)
		{
			frameCount++;
			realtimeSinceStartup += dt;
			frameDelta = dt * timeScale;
			gameTime += frameDelta;
		}

		internal static void Reset()
		{
			gameTime = 0f;
			frameDelta = 0f;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
			realtimeSinceStartup = 0f;
			frameCount = 0;
			inFixedStep = false;
		}
	}

	public enum KeyCode
	{
		None, Backspace, Tab, Return, Escape, Space, Delete, UpArrow, DownArrow, RightArrow, LeftArrow,
		Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
		Mouse0, Mouse1, Mouse2, JoystickButton0, JoystickButton1, JoystickButton2, JoystickButton3
	}

	// Answers what the host sets: axes, buttons, keys and the mouse. A press or release shows as
	// Down or Up during the first frame after it was set.
	public static class Input
	{
		static Dictionary<string, float> axes = new Dictionary<string, float>();
		static HashSet<string> held = new HashSet<string>();
		static HashSet<string> lastHeld = new HashSet<string>();
		static HashSet<string> down = new HashSet<string>();
		static HashSet<string> up = new HashSet<string>();

		public static Vector3 mousePosition;

		public static void SetAxis(string axis, float value)
		{
			axes[axis] = value;
		}

		public static void SetButton(string button, bool pressed)
		{
			if (pressed)
			{
				held.Add(button);
			}
			else
			{
				held.Remove(button);
			}
		}

		public static void SetKey(KeyCode key, bool pressed)
		{
			SetButton("key:" + key, pressed);
		}

		public static void SetMouseButton(int button, bool pressed)
		{
			SetButton("mouse:" + button, pressed);
		}

		internal static void BeginFrame()
		{
			down = new HashSet<string>(held.Except(lastHeld));
			up = new HashSet<string>(lastHeld.Except(held));
			lastHeld = new HashSet<string>(held);
		}

		internal static void Reset()
		{
			axes.Clear();
			held.Clear();
			lastHeld.Clear();
			down.Clear();
			up.Clear();
			mousePosition = Vector3.zero;
		}

		/// <summary>
		/// Returns the last value set, with no smoothing, and 0 for an axis never set. Unity
		/// smooths keyboard axes for GetAxis and throws for an axis name its input manager does not
		/// define.
		/// </summary>
		public static float GetAxis(string axis)
		{
			float v;
			return axes.TryGetValue(axis, out v) ? v : 0f;
		}

		public static float GetAxisRaw(string axis)
		{
			return GetAxis(axis);
		}

		public static bool GetButton(string button) { return held.Contains(button); }
		public static bool GetButtonDown(string button) { return down.Contains(button); }
		public static bool GetButtonUp(string button) { return up.Contains(button); }
		public static bool GetKey(KeyCode key) { return held.Contains("key:" + key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains("key:" + key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains("key:" + key); }
		public static bool GetMouseButton(int button) { return held.Contains("mouse:" + button); }
		public static bool GetMouseButtonDown(int button) { return down.Contains("mouse:" + button); }
		public static bool GetMouseButtonUp(int button) { return up.Contains("mouse:" + button); }

	}

	public static class Screen
	{
		public static int width = 1280;
		public static int height = 720;
		static bool locked;
		public static bool showCursor = true;

		// Locking the cursor puts it at the centre of the screen, as Unity 4 does.
		public static bool lockCursor
		{
			get { return locked; }
			set
			{
				locked = value;
				if (value)
				{
					Input.mousePosition = new Vector3(width / 2, height / 2, 0f);
				}
			}
		}
	}

	public enum ThreadPriority { Low, BelowNormal, Normal, High }

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation = true;
		public int priority;
	}

	public static class Application
	{
		// Host settings.
		public static bool isEditor;
		public static bool quitRequested;

		public static string loadedLevelName = string.Empty;
		public static int loadedLevel;
		public static int targetFrameRate = -1;
		public static ThreadPriority backgroundLoadingPriority = ThreadPriority.Normal;

		internal static void Reset()
		{
			loadedLevelName = string.Empty;
			loadedLevel = 0;
			quitRequested = false;
		}

		public static void LoadLevel(string name)
		{
			Queue(name, false);
		}

		public static void LoadLevelAdditive(string name)
		{
			Queue(name, true);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			return Queue(name, true);
		}

		static AsyncOperation Queue(string name, bool additive)
		{
			AsyncOperation op = new AsyncOperation();
			Engine.levelLoads.Add(new Engine.LevelLoad { name = name, additive = additive, operation = op });
			return op;
		}

		/// <summary>
		/// Only logs and sets quitRequested for the host to read; Unity closes the player.
		/// </summary>
		public static void Quit()
		{
			Debug.Log("Application.Quit");
			quitRequested = true;
		}

		/// <summary>
		/// OpenURL and CaptureScreenshot only log the call here, whereas Unity opens the address or
		/// writes the image file.
		/// </summary>
		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL " + url);
		}

		public static void CaptureScreenshot(string filename)
		{
			Debug.Log("Application.CaptureScreenshot " + filename);
		}
	}

	public static class Debug
	{
		// Host settings: a development build, and where the log goes.
		public static bool isDebugBuild;
		public static Action<string> output = Console.WriteLine;

		static void Write(string level, object message)
		{
			if (output != null)
			{
				output(level + (message == null ? "Null" : Convert.ToString(message, CultureInfo.InvariantCulture)));
			}
		}

		public static void Log(object message) { Write(string.Empty, message); }
		public static void Log(object message, Object context) { Write(string.Empty, message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogError(object message, Object context) { Write("Error: ", message); }
		public static void LogException(Exception exception)
		{
			string where = (exception.StackTrace ?? string.Empty).Split('\n')[0].Trim();
			Write("Exception: ", exception.GetType().Name + ": " + exception.Message + " " + where);
		}
		/// <summary>
		/// Logs a line instead of pausing the editor as Unity does.
		/// </summary>
		public static void Break() { Write(string.Empty, "Debug.Break"); }
		/// <summary>
		/// DrawLine and DrawRay have empty bodies here; in Unity they draw lines in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f) { }
	}

	public static class PlayerPrefs
	{
		// Host setting: the file Save() writes and the first read loads; null keeps values in memory only.
		public static string path;
		static Dictionary<string, string> values;

		static Dictionary<string, string> Values
		{
			get
			{
				if (values == null)
				{
					values = new Dictionary<string, string>();
					if (path != null && File.Exists(path))
					{
						foreach (string line in File.ReadAllLines(path))
						{
							int tab = line.IndexOf('\t');
							if (tab > 0)
							{
								values[line.Substring(0, tab)] = line.Substring(tab + 1);
							}
						}
					}
				}
				return values;
			}
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void SetInt(string key, int value) { Values[key] = value.ToString(CultureInfo.InvariantCulture); }
		public static void SetFloat(string key, float value) { Values[key] = value.ToString("R", CultureInfo.InvariantCulture); }
		public static void SetString(string key, string value) { Values[key] = value; }
		public static void DeleteKey(string key) { Values.Remove(key); }

		public static int GetInt(string key, int defaultValue = 0)
		{
			int v;
			return HasKey(key) && int.TryParse(Values[key], NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			float v;
			return HasKey(key) && float.TryParse(Values[key], NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return HasKey(key) ? Values[key] : defaultValue;
		}

		public static void DeleteAll()
		{
			values = new Dictionary<string, string>();
		}

		public static void Save()
		{
			if (path != null)
			{
				File.WriteAllLines(path, Values.Select(p => p.Key + "\t" + p.Value));
			}
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}
}
