/*
 * Tracks the player's animation state and plays the matching clip on entry; state and
 * currentAttack are public, so other code can set them. Update runs only while Playing: it opens
 * the pause menu on a new pause press and returns from the hurt state to Idle after a short
 * freeze. Once the player is Dead, no further state change is accepted.
 */
using UnityEngine;

public class Player : MonoBehaviour
{
    private Animator anim;
    private InputController input;

    public PlayerState state;
    /// <summary>
    /// Combo index read when entering Attack: 3 and 2 pick their clips, and any other value plays
    /// "Attack 1".
    /// </summary>
    public int currentAttack = 0;

    /// <summary>
    /// Seconds spent in Damage so far; reset to 0 only when Update moves back to Idle.
    /// </summary>
    private float freezeTime = 0f;
    private float damageAnimationDuration = 0.2f;

    public enum PlayerState
    {
       Idle,
       Move,
       Attack,
       Reload,
       Damage,
       Dead
    }

    private void Start()
    {
        input = GetComponent<InputController>();
        anim = GetComponentInChildren<Animator>();
    }

    private void Update()
    {
        if (GameManager.instance.state != GameManager.GameState.Playing)
        {
            return;
        }
        // pausedThisFrame is true only on the press frame, so holding the key does not pause
        // again; the rest of Update still runs this frame.
        if (input.pausedThisFrame)
        {
            GameManager.instance.ChangeState(GameManager.GameState.Paused);
        }

        if (state == PlayerState.Damage)
        {
            // Example: at 60 fps, freezeTime passes 0.2 after about a dozen frames, and the player
            // then returns to Idle.
            if (freezeTime < damageAnimationDuration)
            {
                freezeTime += Time.deltaTime;
            } else
            {
                ChangeState(PlayerState.Idle);
                freezeTime = 0;
            }
        }
    }

    public void ChangeState(PlayerState newState)
    {
        if (newState == state)
        {
            return;
        }

        // Dead is final: every later request is ignored, including Idle from the damage timer.
        if (state == PlayerState.Dead)
        {
            return;
        }

        // Exit states
        switch (state)
        {
            case PlayerState.Idle:
                break;

            case PlayerState.Move:
                break;

            case PlayerState.Attack:
                break;

            case PlayerState.Reload:
                break;

            case PlayerState.Damage:
                break;

            case PlayerState.Dead:
                break;
        }

        // Enter states
        switch (newState)
        {
            case PlayerState.Idle:
                anim.Play("Idle");
                break;

            case PlayerState.Move:
                anim.Play("walk");
                break;

            case PlayerState.Attack:
                if (currentAttack == 3)
                {
                    anim.Play("Attack 3");
                } else if (currentAttack == 2)
                {
                    anim.Play("Attack 2");
                } else
                {
                    anim.Play("Attack 1");
                }
                break;
            case PlayerState.Reload:
                anim.Play("Reloading");
                break;
            case PlayerState.Damage:
                anim.Play("Hurt");
                break;
            case PlayerState.Dead:
                Debug.Log("Ded");
                anim.Play("Death");
                break;
        }

        state = newState;
    }
}
