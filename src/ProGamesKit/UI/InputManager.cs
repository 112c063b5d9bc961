// ProGamesKit: touches for the UI; the mouse is one touch.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProGamesKit
{
	public static class InputManager
	{
		public class Touch
		{
			public Vector2 position;
			public Vector2 deltaPosition;
			public float deltaTime;
			public TouchPhase phase;
		}

		static int frame = -1;
		static List<Touch> touches = new List<Touch>();
		static Vector2 lastPosition;

		// This frame's touches
		public static List<Touch> Touches
		{
			get
			{
				// The first read in a frame polls the mouse and later reads reuse the result. The
				// same list object is cleared and refilled, so a caller that keeps it sees the
				// next frame's contents.
				if (frame != Time.frameCount)
				{
					frame = Time.frameCount;
					touches.Clear();
					Vector2 position = Input.mousePosition;
					bool down = Input.GetMouseButtonDown(0);
					if (down || Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
					{
						touches.Add(new Touch
						{
							position = position,
							deltaPosition = down ? Vector2.zero : position - lastPosition,
							deltaTime = Time.unscaledDeltaTime,
							phase = down ? TouchPhase.Began : Input.GetMouseButtonUp(0) ? TouchPhase.Ended : TouchPhase.Moved
						});
					}
					lastPosition = position;
				}
				return touches;
			}
		}

		public static bool IsHeldWithin(Rect screenRect, out Touch touch)
		{
			// Picks the first touch inside the rectangle, in any phase including Ended.
			touch = Touches.FirstOrDefault(t => screenRect.Contains(t.position));
			return touch != null;
		}
	}
}
