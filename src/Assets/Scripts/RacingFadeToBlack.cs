/*
 * Draws a full-screen black overlay through OnGUI and animates its alpha in a one-way cycle: In,
 * FadingOut, Out, FadingIn, then back to In. FadeOut starts only from In and FadeIn only from Out.
 * Other calls are ignored, so callers should wait for OnOut or OnIn before reversing. Each
 * transition raises its event when it starts or ends. The static Instance points at the last one
 * that ran Awake.
 */
using UnityEngine;
using System;
using System.Linq;

public class RacingFadeToBlack : MonoBehaviour {

	[SerializeField] FadeState startState = FadeState.In;

	public Color testColor;

	public event EventHandler<EventArgs> OnFadingOut;
	public event EventHandler<EventArgs> OnOut;
	public event EventHandler<EventArgs> OnFadingIn;
	public event EventHandler<EventArgs> OnIn;
	
	enum FadeState {
		FadingOut,
		Out,
		FadingIn,
		In
	}

	GUIStyle overlayStyle = new GUIStyle();
	Texture2D overlayTexture;
	FadeState state = FadeState.In;
	int overlayDepth = -1000;
	Color overlayColor;
	int texSize = 64;
	float fadeTime = 0.5f;

	static RacingFadeToBlack instance;

	public static RacingFadeToBlack Instance {
		get { return instance; }
	}
	
	void Awake () {
		instance = this;
		
		// A texSize by texSize texture (64 by 64) is filled with one colour and stretched over the
		// screen by the label style.
		overlayTexture = new Texture2D(texSize, texSize, TextureFormat.ARGB32, false);

		overlayStyle.normal.background = overlayTexture;
		
		// startState picks the initial alpha: transparent for In and opaque for every other state.
		// The matching state is set after that.
		if (startState == FadeState.In) {
			SetOverlayColor(new Color(0, 0, 0, 0));
		} else {
			SetOverlayColor(new Color(0, 0, 0, 1));
		}
		
		state = startState;
	}
	
	void Update() {
		if (state == FadeState.FadingOut) {

			// Alpha changes by ClampedDeltaTime divided by fadeTime each frame. At 60 fps that is
			// (1/60)/0.5, about 0.033, so the fade takes about 30 frames. Above 60 fps the clamp
			// still counts 1/60 per frame, so the fade ends sooner in real time.
			float newFade = overlayColor.a + ((1 / fadeTime) * ClampedDeltaTime);
			
			if (newFade >= 1) {
				SetOverlayColor(new Color(0, 0, 0, 1));
				
				state = FadeState.Out;
				if (OnOut != null)
					OnOut(this, EventArgs.Empty);
			} else {
				SetOverlayColor(new Color(0, 0, 0, newFade));
			}
		} else if (state == FadeState.FadingIn) {
			
			float newFade = overlayColor.a - ((1 / fadeTime) * ClampedDeltaTime);
			if (newFade <= 0) {
				SetOverlayColor(new Color(0, 0, 0, 0));

				state = FadeState.In;
				if (OnIn != null)
					OnIn(this, EventArgs.Empty);
			}
			else {
				SetOverlayColor(new Color(0, 0, 0, newFade));
			}
		}
	}
	
	float ClampedDeltaTime {
		// Get the deltaTime but limit it within a certain range to make fading more stable.
		get { return Mathf.Clamp(Time.deltaTime, 1f / 60f, 1f / 15f); }
	}
	
	void OnGUI() {
		// Nothing is drawn while fully faded in, so a transparent overlay never draws over the
		// GUI.
		if (state != FadeState.In) {
			// Make sure we are on the very top.
			GUI.depth = overlayDepth;
			
			GUI.Label(new Rect(0, 0, Screen.width, Screen.height), overlayTexture, overlayStyle);
		}
	}
	
	public void FadeOut() {
		if (state != FadeState.In)
			return;
		
		state = FadeState.FadingOut;

		if (OnFadingOut != null)
			OnFadingOut(this, EventArgs.Empty);
	}
	
	public void FadeIn() {
		if (state != FadeState.Out)
			return;
		
		state = FadeState.FadingIn;

		if (OnFadingIn != null)
			OnFadingIn(this, EventArgs.Empty);
	}
	
	void SetOverlayColor(Color newColor) {
		// Each call rewrites all 4096 pixels and uploads the texture again. testColor only mirrors
		// the current colour.
		Color[] pixels = Enumerable.Repeat(newColor,  texSize * texSize).ToArray();
		testColor = newColor;
		overlayColor = newColor;
		overlayTexture.SetPixels(pixels);
		overlayTexture.Apply();
	}
}
