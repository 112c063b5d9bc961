using UnityEngine;

public class SceneLoader : MonoBehaviour {

	private bool loading = false;
	private float displayTime = 0;
	public float minDisplayTime = 0.1f;
	// Use this for initialization
	protected void Awake ()
	{
		loading = false;
		displayTime = 0;
	}
	
	// Update is called once per frame
	protected void Update ()
	{
		displayTime += Time.deltaTime;
		
		// The loading flag makes sure the next build-index scene is requested only once, after
		// minDisplayTime has passed.
		if (!loading && displayTime > minDisplayTime)
		{
			Application.LoadLevel(Application.loadedLevel + 1);
			loading = true;
		}
	}
}
