using UnityEngine;

// The engine's sound follows the truck's revs and throttle. Nothing is audible here: it keeps its state.
public class EngineSoundSystem : MonoBehaviour
{
	public float maxRPM = 8000.0f;
	public float engineVolume = 1.0f;
	public float fSimulatedRPM;
	public float m_fOffOnBlend;	// -1 off the throttle .. 1 on it

	public bool IsPlaying
	{
		get;
		private set;
	}

	// Percentage 0.0 - 100.0
	public float Damage
	{
		get;
		set;
	}

	public float RPM
	{
		set { fSimulatedRPM = Mathf.Clamp(value, 0.0f, maxRPM); }
	}

	public float OnOffBlend
	{
		set { m_fOffOnBlend = Mathf.Clamp(value, -1.0f, 1.0f); }
	}

	public void Play()
	{
		IsPlaying = true;
	}

	public void Pause()
	{
		IsPlaying = false;
	}
}
