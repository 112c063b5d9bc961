/*
 * Awards coins and plays a sound once the level's target comes within 3 units. Until then the
 * object bobs vertically each frame.
 */
using UnityEngine;

public class Collectable : MonoBehaviour
{
    public int valueCoins = 100;
    public string collectedSoundName = "coin_collect";

    private void Update()
    {
        // Distance is measured in 3D, so z differences count toward the 3-unit radius.
        if (RacingLevel.Instance.Target != null)
        {
            Vector3 targetPos = RacingLevel.Instance.Target.position;
            if (Vector3.Distance(targetPos, transform.position) < 3f)
            {
                OnCollected();
            }
        }

        // add a little magic
        transform.position += Vector3.up * Mathf.Sin(transform.position.x + Time.realtimeSinceStartup * 10f) * 0.05f;
    }

    protected void OnCollected()
    {
        // Destroy takes effect at the end of the frame, so the lines below still run.
        Destroy(gameObject);
        CoinsManager.AddCoins(valueCoins);

        if (!string.IsNullOrEmpty(collectedSoundName))
        {
            ProGamesKit.SoundManager.Instance.PlaySound(collectedSoundName);
        }
    }

}
