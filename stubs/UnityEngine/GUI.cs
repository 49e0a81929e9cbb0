// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUIStyle
	{
	}

	// Immediate-mode GUI without a screen. A test types with GUI.TypeText(controlName, text):
	// that control gets the focus (as if clicked) and the text is added to what the next
	// TextField drawn under that name returns ('\b' deletes the last character).
	public static class GUI
	{
		static readonly Dictionary<string, string> typed = new Dictionary<string, string>();
		static string next_name = "";
		static string focused = "";

		public static void TypeText(string controlName, string text)
		{
			controlName = controlName ?? "";
			string pending;
			typed.TryGetValue(controlName, out pending);
			typed[controlName] = pending + text;
			focused = controlName;
		}

		// Forgets focus, names and pending typing; EngineLoop.Reset calls it.
		public static void Reset()
		{
			typed.Clear();
			next_name = "";
			focused = "";
		}

		public static void SetNextControlName(string name)
		{
			next_name = name ?? "";
		}

		public static void FocusControl(string name)
		{
			focused = name ?? "";
		}

		public static string GetNameOfFocusedControl()
		{
			return focused;
		}

		public static string TextField(Rect position, string text, GUIStyle style)
		{
			return TextField(position, text, -1, style);
		}

		public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
		{
			string name = next_name;
			next_name = "";
			System.Text.StringBuilder sb = new System.Text.StringBuilder(text ?? "");
			string pending;
			if (typed.TryGetValue(name, out pending))
			{
				typed.Remove(name);
				foreach (char c in pending)
				{
					if (c != '\b')
					{
						sb.Append(c);
					}
					else if (sb.Length > 0)
					{
						sb.Length--;
					}
				}
			}
			if (maxLength >= 0 && sb.Length > maxLength)
			{
				sb.Length = maxLength;
			}
			return sb.ToString();
		}
	}
}
