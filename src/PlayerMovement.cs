/*
 * Moves the player each frame by setting the Rigidbody2D velocity from normalized input. It
 * switches the Player between Idle and Move and keeps the sprite's facing and
 * PlayerAttack.attackDir matched to the last horizontal input. When the game is not Playing, or
 * the player is attacking, damaged, reloading or dead, velocity is zeroed instead. A footstep
 * sound repeats at a fixed interval while the player moves.
 */
using UnityEngine;

[RequireComponent (typeof(Player))]
public class PlayerMovement : MonoBehaviour
{

    InputController input;
    Rigidbody2D rb;
    Player player;
    GameManager gameManager;
    [SerializeField]
    private float speed;

    [SerializeField] float timeBetweenSoundeffect = 0.8f;

    SpriteRenderer sprite;

    PlayerAttack attack;

    /// <summary>
    /// At zero, the next moving frame plays a step at once. Resetting it on stopping or being
    /// blocked makes each new walk start with a step.
    /// </summary>
    float timeUntilSoundeffect;

    private void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        input = GetComponent<InputController>();
        player = GetComponent<Player>();
        gameManager = GameManager.instance;
        sprite = GetComponentInChildren<SpriteRenderer>();   
        attack = GetComponent<PlayerAttack>();
    }

    private void Update()
    {

        if (!canMove())
        {
            rb.linearVelocity = Vector2.zero;
            timeUntilSoundeffect = 0;
            return;
        }

        // Normalizing a zero vector gives zero, so only input with no movement at all counts as
        // idle.
        if(input.movement.normalized == Vector2.zero)
        {
            player.ChangeState(Player.PlayerState.Idle);
        }
        else
        {
            player.ChangeState(Player.PlayerState.Move);
            // Purely vertical input keeps the previous facing, so the attack box stays on the last
            // horizontal side.
            if(input.movement.x != 0)
            {
                sprite.flipX = input.movement.x < 0;
                if(input.movement.x > 0)
                {
                    attack.attackDir = 1;
                }
                else if (input.movement.x < 0) {
                    attack.attackDir = -1;
                }
            }
            
        }
        // Normalizing keeps diagonal movement at the same speed as straight movement.
        rb.linearVelocity = input.movement.normalized * speed;

        // The state was just set above, so this branch means the player had no input this frame.
        if (player.state == Player.PlayerState.Idle)
        {
            timeUntilSoundeffect = 0;
            return;
        }
        if (timeUntilSoundeffect > 0)
        {
            timeUntilSoundeffect -= Time.deltaTime;
            return;
        }
        timeUntilSoundeffect = timeBetweenSoundeffect;
        SoundManager.instance.PlaySound("Step");
    }

    bool  canMove()
    {
        if (gameManager.state != GameManager.GameState.Playing)
        {
            return false;
        }

        switch (player.state) {
            case Player.PlayerState.Attack:
                return false;
            case Player.PlayerState.Damage:
                return false;
            case Player.PlayerState.Reload:
                return false;
            case Player.PlayerState.Dead:
                return false;
            default:
                return true;
        }
    }
}
