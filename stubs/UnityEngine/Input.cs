// Stand-in for the Unity engine (not Unity): only the members that src/ calls.

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	// Plain fields so tests can build touches directly.
	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
		public int tapCount;
	}

	public struct AccelerationEvent
	{
		public Vector3 acceleration;
		public float deltaTime;

		public AccelerationEvent(Vector3 acceleration, float deltaTime)
		{
			this.acceleration = acceleration;
			this.deltaTime = deltaTime;
		}
	}

	// The touch screen and mouse as set by tests. Values stay as set until changed; the mouse
	// Down/Up flags compare the buttons with their state at the end of the last Step.
	public static class Input
	{
		static Touch[] s_touches = new Touch[0];
		static Vector3 s_mouse;
		static readonly bool[] s_buttons = new bool[3];
		static readonly bool[] s_lastButtons = new bool[3];
		static Vector3 s_acceleration;
		static AccelerationEvent[] s_accelerationEvents = new AccelerationEvent[0];

		public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }

		public static int touchCount { get { return s_touches.Length; } }

		public static Touch GetTouch(int index)
		{
			return s_touches[index];
		}

		public static Vector3 mousePosition { get { return s_mouse; } }

		public static bool GetMouseButton(int button)
		{
			return s_buttons[button];
		}

		public static bool GetMouseButtonDown(int button)
		{
			return s_buttons[button] && !s_lastButtons[button];
		}

		public static bool GetMouseButtonUp(int button)
		{
			return !s_buttons[button] && s_lastButtons[button];
		}

		public static Vector3 acceleration { get { return s_acceleration; } }

		public static AccelerationEvent[] accelerationEvents { get { return (AccelerationEvent[])s_accelerationEvents.Clone(); } }

		// Not part of Unity: the touches of the coming frames (none when called empty).
		public static void SetTouches(params Touch[] touches)
		{
			s_touches = touches == null ? new Touch[0] : (Touch[])touches.Clone();
		}

		// Not part of Unity: moves the mouse (screen pixels, y up) and sets one button.
		public static void SetMouse(Vector3 position, bool down, int button = 0)
		{
			s_mouse = position;
			s_buttons[button] = down;
		}

		// Not part of Unity: the accelerometer reading.
		public static void SetAcceleration(Vector3 acceleration)
		{
			s_acceleration = acceleration;
		}

		// Not part of Unity: the accelerometer events of the coming frames.
		public static void SetAccelerationEvents(params AccelerationEvent[] events)
		{
			s_accelerationEvents = events == null ? new AccelerationEvent[0] : (AccelerationEvent[])events.Clone();
		}

		internal static void EndFrame()
		{
			for (int i = 0; i < s_buttons.Length; ++i)
				s_lastButtons[i] = s_buttons[i];
		}

		internal static void ResetState()
		{
			s_touches = new Touch[0];
			s_mouse = Vector3.zero;
			for (int i = 0; i < s_buttons.Length; ++i)
			{
				s_buttons[i] = false;
				s_lastButtons[i] = false;
			}
			s_acceleration = Vector3.zero;
			s_accelerationEvents = new AccelerationEvent[0];
		}
	}
}
