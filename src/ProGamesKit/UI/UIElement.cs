// ProGamesKit UI: a world-space element seen by the UI camera; shows and hides with its children and passes messages up.
using System.Collections.Generic;
using UnityEngine;

namespace ProGamesKit.UI
{
	public class UIElement : MonoBehaviour
	{
		public enum AnchorX { None, Left, Center, Right }
		public enum AnchorY { None, Bottom, Center, Top }

		public string frameName;
		public Vector2 frameSize = new Vector2(2, 1);
		public bool maintainFrameAspect;
		public AnchorX anchorX;
		public AnchorY anchorY;
		public float anchorOffsetX;
		public float anchorOffsetY;

		// False for what a parent's Show leaves hidden (prompts, win/lose panels, lock icons)
		public bool showWithParent = true;

		[SerializeField] string textValue = string.Empty;
		/// <summary>
		/// Starts true, so the first Show runs OnShow.
		/// </summary>
		bool hidden = true;
		bool clipped;

		/// <summary>
		/// A null value is stored as an empty string.
		/// </summary>
		public string TextValue { get { return textValue; } set { textValue = value ?? string.Empty; } }
		public string CurrentFrame { get; private set; }
		public Color FrameTint { get; private set; } = Color.white;
		public bool AllowInput { get; set; } = true;
		public bool IsHidden { get { return hidden; } }
		public bool IsIdle { get { return !hidden; } }

		// Shown, under shown parents, and not clipped away
		public bool IsVisible
		{
			// Checks every ancestor element in turn, so one hidden or clipped parent hides the
			// whole branch.
			get { return !hidden && !clipped && gameObject.activeInHierarchy && (ParentElement == null || ParentElement.IsVisible); }
		}

		public UIElement ParentElement
		{
			get
			{
				// Skips transforms that have no UIElement and returns only the nearest element
				// above.
				for (Transform t = transform.parent; t != null; t = t.parent)
				{
					UIElement e = t.GetComponent<UIElement>();
					if (e != null)
					{
						return e;
					}
				}
				return null;
			}
		}

		// The nearest elements below this one
		public IEnumerable<UIElement> ChildElements
		{
			get
			{
				List<UIElement> found = new List<UIElement>();
				Collect(transform, found);
				return found;
			}
		}

		/// <summary>
		/// The search goes depth first and stops at the first UIElement on each branch. Elements
		/// below a child element are not collected; that child reaches them through its own OnShow
		/// and OnHide.
		/// </summary>
		static void Collect(Transform parent, List<UIElement> found)
		{
			foreach (Transform child in parent)
			{
				UIElement e = child.GetComponent<UIElement>();
				if (e != null)
				{
					found.Add(e);
				}
				else
				{
					Collect(child, found);
				}
			}
		}

		public bool Contains(UIElement element)
		{
			// True for this element itself and for any element whose ParentElement chain reaches
			// it.
			for (UIElement e = element; e != null; e = e.ParentElement)
			{
				if (e == this)
				{
					return true;
				}
			}
			return false;
		}

		public void InitUI()
		{
			UpdatePosFromAnchor();
			CreateFrameSprites(frameName);
		}

		public void Show()
		{
			// The frame is set on every call, but OnShow runs only when the element was hidden, so
			// showing a shown element leaves its children as they are.
			CreateFrameSprites(frameName);
			if (hidden)
			{
				hidden = false;
				OnShow();
			}
		}

		public void RequestHide()
		{
			if (!hidden)
			{
				hidden = true;
				OnHide();
			}
		}

		protected virtual void OnShow()
		{
			foreach (UIElement child in ChildElements)
			{
				// Children with showWithParent false keep their current state here, yet OnHide
				// below hides every child.
				if (child.showWithParent)
				{
					child.Show();
				}
			}
		}

		protected virtual void OnHide()
		{
			foreach (UIElement child in ChildElements)
			{
				child.RequestHide();
			}
		}

		public virtual void UpdateUI(float deltaTime) { }

		public virtual bool ProcessInput(InputManager.Touch touch) { return false; }

		// Unhandled messages go to the parent element; from a root, to the modal listener
		public virtual void ProcessMessage(UIElement sender, string message)
		{
			UIElement parent = ParentElement;
			// Messages bubble up the element tree. At a root they go to the modal listener only
			// when the sender is not inside it. A listener that is itself a root reaches its own
			// base ProcessMessage at that point, and this check is what stops it calling itself
			// again.
			UIController listener = UISystem.Instance == null ? null : UISystem.Instance.ModalListner;
			if (parent != null)
			{
				parent.ProcessMessage(sender, message);
			}
			else if (listener != null && !listener.Contains(sender))
			{
				listener.ProcessMessage(sender, message);
			}
		}

		public void CreateFrameSprites(string frame) { CurrentFrame = frame; }

		public void SetFrameTint(Color tint) { FrameTint = tint; }

		public void UpdatePosFromAnchor()
		{
			// Without an input camera the element stays where it is.
			Camera cam = UISystem.InputCamera;
			if (cam == null)
			{
				return;
			}
			Vector3 p = transform.position, c = cam.transform.position;
			// orthographicSize is half the view height, and times aspect it gives half the width.
			// With size 5, aspect 1.6, a camera at x 0 and anchorOffsetX 1, Left gives x = -7,
			// Right gives 7 and Center gives 1.
			float halfWidth = cam.orthographicSize * cam.aspect, halfHeight = cam.orthographicSize;
			if (anchorX != AnchorX.None)
			{
				// Left, Right, Bottom and Top offsets move inward from the edge, while a Center
				// offset is added toward right or up.
				p.x = anchorX == AnchorX.Left ? c.x - halfWidth + anchorOffsetX : anchorX == AnchorX.Right ? c.x + halfWidth - anchorOffsetX : c.x + anchorOffsetX;
			}
			if (anchorY != AnchorY.None)
			{
				p.y = anchorY == AnchorY.Bottom ? c.y - halfHeight + anchorOffsetY : anchorY == AnchorY.Top ? c.y + halfHeight - anchorOffsetY : c.y + anchorOffsetY;
			}
			transform.position = p;
		}

		// Outside the bounds an element is neither drawn nor pressed
		public void ClipAgainstWorldBounds(Bounds bounds)
		{
			// The element's box is frameSize around its position, with depth 1.
			clipped = !bounds.Intersects(new Bounds(transform.position, new Vector3(frameSize.x, frameSize.y, 1)));
		}

		public Rect ScreenRect
		{
			get
			{
				Vector3 half = new Vector3(frameSize.x / 2, frameSize.y / 2, 0);
				return GetScreenSpaceRect(transform.position - half, transform.position + half);
			}
		}

		public Rect GetScreenSpaceRect(Vector3 worldMin, Vector3 worldMax)
		{
			Vector3 min = UISystem.InputCamera.WorldToScreenPoint(worldMin), max = UISystem.InputCamera.WorldToScreenPoint(worldMax);
			// Width and height are the screen distances between the two projected corners.
			return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
		}
	}
}
