/*
 * Marks a point on the course that counts as passed once the level's target moves past it on the x
 * axis. A finish line hands off to RacingLevel.OnRaceFinished. Any other checkpoint runs its
 * cleared effects and then reports to RacingLevel.OnCheckpointCleared. The effects either swap the
 * sprite or play a child animation, and then Update waits for that animation to stop. After it
 * stops, the done animation plays, child particle systems start, and an optional sound plays.
 */
using UnityEngine;

using ProGamesKit;
using ProGamesKit.Sprite;

public class Checkpoint : MonoBehaviour
{
    public bool isFinishLine;
    public string spriteNameCleared = string.Empty;
    public string animNameOnCleared = string.Empty;
    public string animNameDone = string.Empty;
    public string clearedSoundName = "checkpoint_passed";
    public string animFinishedSoundName = string.Empty;

    private bool cleared;
    private bool playingClearAnim;

    void Awake()
    {
    }

    // Use this for initialization
    void Start()
    {
        cleared = false;
        playingClearAnim = false;
    }

    // Update is called once per frame
    void Update()
    {
        // The cleared flag makes this fire once; passing is judged by x alone.
        if (!cleared && RacingLevel.Instance != null && RacingLevel.Instance.Target != null)
        {
            Vector3 targetPos = RacingLevel.Instance.Target.position;
            if (targetPos.x > transform.position.x)
            {
                cleared = true;
                if (isFinishLine)
                {
                    RacingLevel.Instance.OnRaceFinished(this);
                }
                else
                {
                    OnCleared();
                }
            }
        }

        // Polls every frame until the clear animation stops, since it has no completion callback.
        if (cleared && playingClearAnim)
        {
            Animation anim = GetComponentInChildren<Animation>();
            if (anim != null && !anim.isPlaying)
            {
                playingClearAnim = false;
                anim.Play(animNameDone);

                // start particle stuff
                ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem particle in systems)
                    particle.Play();

                if (!string.IsNullOrEmpty(animFinishedSoundName))
                {
                    SoundManager.Instance.PlaySound(animFinishedSoundName);
                }
            }
        }
    }

    private void OnCleared()
    {
        // A sprite swap replaces the animation path, so playingClearAnim stays false and no done
        // animation or particles follow.
        if (!string.IsNullOrEmpty(spriteNameCleared))
        {
            WorldSprite sprite = GetComponent<WorldSprite>();
            sprite.Create(spriteNameCleared);
        }
        else
        {
            Animation anim = GetComponentInChildren<Animation>();
            if (anim != null)
            {
                anim.Play(animNameOnCleared);
            }
            // Set even when no Animation child exists, in which case Update never finds one to
            // finish.
            playingClearAnim = true;
        }

        if (!string.IsNullOrEmpty(clearedSoundName))
        {
            SoundManager.Instance.PlaySound(clearedSoundName);
        }

        RacingLevel.Instance.OnCheckpointCleared(this);
    }

    private void OnClearedFinished()
    {
        Animation anim = GetComponentInChildren<Animation>();
        if (anim != null)
        {
            anim.Play(animNameDone);
        }
    }
}
