// ProGamesKit UI: finds the elements, shows the screens, hands them the touches and updates them each frame.
using System.Linq;
using UnityEngine;

namespace ProGamesKit.UI
{
	public class UISystem : MonoBehaviour
	{
		public UIElement initialBaseElement;
		UIElement[] elements = new UIElement[0];

		public static UISystem Instance { get; private set; }

		// The UI camera: the one on this object, else the main camera
		public static Camera InputCamera
		{
			get
			{
				Camera camera = Instance == null ? null : Instance.GetComponent<Camera>();
				return camera != null ? camera : Camera.main;
			}
		}

		// Receives the messages that no element handles
		public UIController ModalListner { get; set; }

		// While set, only this dialog takes input
		public UIController ModalDialog { get; set; }

		// The screen NavigateTo showed last
		public UIElement CurrentScreen { get; private set; }

		void Awake()
		{
			// The last UISystem to wake becomes Instance.
			Instance = this;
		}

		void Start()
		{
			RefreshChildren();
			foreach (UIElement e in elements)
			{
				e.InitUI();
			}
			if (initialBaseElement != null)
			{
				NavigateTo(initialBaseElement.name);
			}
		}

		public static UIElement Element(string name) { return Instance.GetElement(name); }

		// Any element by name, shown or not
		public UIElement GetElement(string name)
		{
			// When names repeat, the first found is returned; FindObjectsOfType gives no fixed
			// order.
			return FindObjectsOfType<UIElement>().FirstOrDefault(e => e.name == name);
		}

		public void NavigateTo(string name)
		{
			UIElement target = GetElement(name);
			// Navigating to the current screen shows it again without hiding it first.
			if (CurrentScreen != null && CurrentScreen != target)
			{
				CurrentScreen.RequestHide();
			}
			CurrentScreen = target;
			target.Show();
		}

		public void RefreshChildren()
		{
			elements = FindObjectsOfType<UIElement>();
		}

		void Update()
		{
			// Searched every frame, so elements made or destroyed since last frame are included.
			RefreshChildren();
			foreach (InputManager.Touch touch in InputManager.Touches.ToArray())
			{
				foreach (UIElement e in elements.Where(TakesInput).ToArray())
				{
					// Checked again because an earlier element's input in this pass can hide
					// elements or set ModalDialog.
					if (e != null && TakesInput(e))
					{
						e.ProcessInput(touch);
					}
				}
			}
			foreach (UIElement e in elements)
			{
				if (e != null && e.IsVisible)
				{
					// Unscaled, so UI timers keep running while Time.timeScale is 0.
					e.UpdateUI(Time.unscaledDeltaTime);
				}
			}
		}

		bool TakesInput(UIElement e)
		{
			return e.IsVisible && e.AllowInput && (ModalDialog == null || ModalDialog.Contains(e));
		}
	}
}
