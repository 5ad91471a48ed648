// Engine stand-in: Unity's immediate-mode GUI. Nothing is drawn: each label, box, button, toggle and
// texture of a frame is recorded with its rectangle and text, so a host can print the screen as
// text; a button or toggle answers true when the host clicks inside its rectangle.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public class GUIRecord
	{
		public string kind;
		public Rect rect;
		public string text;
		public bool value;
		public int depth;

		public override string ToString()
		{
			return kind + " \"" + text + "\"" + (kind == "toggle" ? (value ? " [x]" : " [ ]") : string.Empty)
				+ " at (" + (int)rect.x + ", " + (int)rect.y + ", " + (int)rect.width + ", " + (int)rect.height + ")";
		}
	}

	public class GUIContent
	{
		public string text = string.Empty;
		public Texture image;
		public string tooltip = string.Empty;

		public GUIContent()
		{
		}

		public GUIContent(string text)
		{
			this.text = text;
		}

		public GUIContent(Texture image)
		{
			this.image = image;
		}

		public GUIContent(string text, Texture image)
		{
			this.text = text;
			this.image = image;
		}
	}

	public class GUIStyleState
	{
		public Color textColor = Color.black;
		public Texture2D background;
	}

	public class RectOffset
	{
		public int left, right, top, bottom;
	}

	public class GUIStyle
	{
		public string name = string.Empty;
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public bool wordWrap;
		public bool richText = true;
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState hover = new GUIStyleState();
		public GUIStyleState active = new GUIStyleState();
		public GUIStyleState focused = new GUIStyleState();
		public RectOffset padding = new RectOffset();
		public RectOffset margin = new RectOffset();
		public Vector2 contentOffset;

		public GUIStyle()
		{
		}

		/// <summary>
		/// Only these five fields are copied, while Unity's copy constructor copies the whole
		/// style, including its states, offsets and rich-text flag.
		/// </summary>
		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			fontSize = other.fontSize;
			fontStyle = other.fontStyle;
			alignment = other.alignment;
			wordWrap = other.wordWrap;
		}

		/// <summary>
		/// Every read gives a fresh style here, while Unity hands back one shared instance.
		/// </summary>
		public static GUIStyle none
		{
			get { return new GUIStyle(); }
		}
	}

	// Styles are made on demand by name.
	public class GUISkin : Object
	{
		Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();

		public GUIStyle label { get { return GetStyle("label"); } set { styles["label"] = value; } }
		public GUIStyle button { get { return GetStyle("button"); } set { styles["button"] = value; } }
		public GUIStyle toggle { get { return GetStyle("toggle"); } set { styles["toggle"] = value; } }
		public GUIStyle box { get { return GetStyle("box"); } set { styles["box"] = value; } }
		public GUIStyle textField { get { return GetStyle("textField"); } set { styles["textField"] = value; } }
		public GUIStyle window { get { return GetStyle("window"); } set { styles["window"] = value; } }

		/// <summary>
		/// An unknown name makes and keeps a blank style here, while Unity's GetStyle logs a
		/// warning and returns an error style.
		/// </summary>
		public GUIStyle GetStyle(string styleName)
		{
			GUIStyle style;
			if (!styles.TryGetValue(styleName, out style))
			{
				style = new GUIStyle { name = styleName };
				styles[styleName] = style;
			}
			return style;
		}
	}

	public static class GUI
	{
		static GUISkin defaultSkin = new GUISkin();
		static GUISkin currentSkin;
		static List<GUIRecord> drawing = new List<GUIRecord>();
		static Vector2? pendingClick;
		static Vector2? frameClick;

		public static int depth;
		public static Color color = Color.white;
		public static Color backgroundColor = Color.white;
		public static Color contentColor = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static bool enabled = true;
		public static bool changed;

		// What the last finished frame drew, in drawing order.
		public static List<GUIRecord> lastFrame = new List<GUIRecord>();

		public static GUISkin skin
		{
			get { return currentSkin ?? defaultSkin; }
			set { currentSkin = value; }
		}

		// Host: click at a point of the screen (GUI coordinates, y down) during the next frame.
		public static void Click(Vector2 point)
		{
			pendingClick = point;
		}

		// Host: click the centre of the last frame's button or toggle showing this text.
		public static bool Click(string text)
		{
			GUIRecord target = lastFrame.LastOrDefault(r => (r.kind == "button" || r.kind == "toggle") && r.text == text);
			if (target == null)
			{
				return false;
			}
			Click(target.rect.center);
			return true;
		}

		internal static void BeginFrame()
		{
			drawing = new List<GUIRecord>();
			frameClick = pendingClick;
			pendingClick = null;
			currentSkin = null;
			color = Color.white;
			matrix = Matrix4x4.identity;
			depth = 0;
		}

		internal static void EndFrame()
		{
			lastFrame = drawing;
			drawing = new List<GUIRecord>();
		}

		internal static void Reset()
		{
			drawing = new List<GUIRecord>();
			lastFrame = new List<GUIRecord>();
			pendingClick = null;
			frameClick = null;
			currentSkin = null;
		}

		static GUIRecord Record(string kind, Rect rect, string text, bool value = false)
		{
			GUIRecord r = new GUIRecord { kind = kind, rect = rect, text = text ?? string.Empty, value = value, depth = depth };
			drawing.Add(r);
			return r;
		}

		static bool Clicked(Rect rect)
		{
			if (frameClick.HasValue && enabled && rect.Contains(frameClick.Value))
			{
				frameClick = null;
				return true;
			}
			return false;
		}

		static string TextOf(Texture image)
		{
			return image == null ? string.Empty : "<" + image.name + ">";
		}

		public static void Label(Rect position, string text) { Record("label", position, text); }
		/// <summary>
		/// The style argument is ignored here and in every other overload that takes one, so
		/// alignment, font and padding change nothing in the record, while in Unity they set how
		/// the content is laid out and drawn.
		/// </summary>
		public static void Label(Rect position, string text, GUIStyle style) { Record("label", position, text); }
		public static void Label(Rect position, Texture image) { Record("label", position, TextOf(image)); }
		public static void Label(Rect position, GUIContent content) { Record("label", position, content.text); }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { Record("label", position, content.text); }
		public static void Box(Rect position, string text) { Record("box", position, text); }
		public static void Box(Rect position, string text, GUIStyle style) { Record("box", position, text); }
		public static void Box(Rect position, Texture image) { Record("box", position, TextOf(image)); }

		public static bool Button(Rect position, string text) { Record("button", position, text); return Clicked(position); }
		public static bool Button(Rect position, string text, GUIStyle style) { Record("button", position, text); return Clicked(position); }
		public static bool Button(Rect position, Texture image) { Record("button", position, TextOf(image)); return Clicked(position); }
		public static bool Button(Rect position, Texture image, GUIStyle style) { Record("button", position, TextOf(image)); return Clicked(position); }
		public static bool Button(Rect position, GUIContent content) { Record("button", position, content.text); return Clicked(position); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { Record("button", position, content.text); return Clicked(position); }

		public static bool Toggle(Rect position, bool value, string text) { return Toggle(position, value, text, skin.toggle); }
		public static bool Toggle(Rect position, bool value, Texture image) { return Toggle(position, value, TextOf(image), skin.toggle); }
		public static bool Toggle(Rect position, bool value, Texture image, GUIStyle style) { return Toggle(position, value, TextOf(image), style); }
		public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style) { return Toggle(position, value, content.text, style); }

		public static bool Toggle(Rect position, bool value, string text, GUIStyle style)
		{
			Record("toggle", position, text, value);
			if (Clicked(position))
			{
				changed = true;
				return !value;
			}
			return value;
		}

		public static void DrawTexture(Rect position, Texture image) { Record("texture", position, TextOf(image)); }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { Record("texture", position, TextOf(image)); }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { Record("texture", position, TextOf(image)); }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { Record("texture", position, TextOf(image)); }
	}

	public static class GUIUtility
	{
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
		{
			Vector3 pivot = new Vector3(pivotPoint.x, pivotPoint.y, 0f);
			GUI.matrix = Matrix4x4.TRS(pivot, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(-pivot, Quaternion.identity, Vector3.one) * GUI.matrix;
		}
	}
}
