/*
 * Drives one enemy as a timed state machine. Update runs only while GameManager is Playing: it
 * advances timeInState, zeroes velocity, checks death and attack range, then runs the handler for
 * the current state. Handlers pick a new random state once stateDuration or a fixed duration runs
 * out, and ChangeState rolls the new duration and plays the matching animation. Attacks take two
 * steps: TryAttack enters attack and schedules LandAttack after attackChargeup, which damages the
 * player's Health if still in range. Stun, Knockback and Yarn interrupt this, and EnemyAiBoss
 * overrides them along with the animation and sound hooks.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnemyAi : MonoBehaviour
{
    private Rigidbody2D rb;
    private Transform player;
    private Health health;
    private GameManager gameManager;

    private Shake shake;
    protected Animator anim;
    private SpriteRenderer sprite;
    
    [Header("Debug")]
    [SerializeField] private EnemyState state = EnemyState.idle;
    [SerializeField] private Vector3 randomPos;
    [SerializeField] private float stateDuration;
    [SerializeField] private float timeInState;
    /// <summary>
    /// Counts down only inside TryAttack; while above zero no new attack can start.
    /// </summary>
    [SerializeField] private float currentAttackCooldown;

    [SerializeField] private float speed = 1;
    /// <summary>
    /// Bounds of the offset added to the current position for moveRandom targets, with x and y
    /// drawn separately.
    /// </summary>
    [SerializeField] private Vector2 minRandom = new Vector2(-1, -0.5f);
    [SerializeField] private Vector2 maxRandom = new Vector2(1, 0.5f);
    [SerializeField] private float distanceToChangeDirection = 0.25f;
    [SerializeField] private float attackRange = 1;
    [SerializeField] private float attackChargeup = 1;
    /// <summary>
    /// Each duration vector is a (min, max) range for Random.Range, rolled when the matching state
    /// is entered.
    /// </summary>
    [SerializeField] private Vector2 idleDuration = new Vector2(0.8f, 1.5f);
    [SerializeField] private Vector2 moveAwayDuration = new Vector2(0.5f, 1);
    [SerializeField] private Vector2 moveTowardsDuration = new Vector2(0.8f, 1.2f);
    [SerializeField] private Vector2 moveRandomDuration = new Vector2(0.3f, 0.8f);
    [SerializeField] private int damage = 1;
    [SerializeField] private float attackCooldown = 1;
    /// <summary>
    /// Fixed lengths, in seconds of timeInState, after which stunned, knockedback, yarned and dead
    /// end.
    /// </summary>
    [SerializeField] private float stunDuration = 0.5f;
    [SerializeField] private float knockbackDuration = 0.05f;
    [SerializeField] private float yarnedDuration = 2;
    [SerializeField] private float deadDuration = 1;
    /// <summary>
    /// Fraction of velocity removed per second by SlowDown.
    /// </summary>
    [SerializeField] private float friction = 1;
    
    [Header("Behavior Settings")]
    [SerializeField] private float chanceMoveTowards = 0.5f;
    [SerializeField] private float chanceMoveAway = 0.2f;
    [SerializeField] private float chanceMoveAwayHurt = 0.5f;
    [SerializeField] private float chanceIdle = 0.1f;
    /// <summary>
    /// At or below this health, chanceMoveAwayHurt replaces chanceMoveAway.
    /// </summary>
    [SerializeField] private int hurtTreshold = 3;
    [SerializeField] private float chanceMoveRandom = 0.2f;
    
    [Header("Shake Settings")]
    [SerializeField]
    public float shakeDuration = 1f;
    public float shakeFrequency = 0.01f;
    public float shakeMagnitude = 0.25f;

    private void Start()
    {
        health = GetComponent<Health>();
        rb = GetComponent<Rigidbody2D>();
        shake = GetComponent<Shake>();
        player = GameObject.FindWithTag("Player").transform;
        gameManager = GameManager.instance;

        anim = GetComponentInChildren<Animator>();
        sprite = GetComponentInChildren<SpriteRenderer>();

        // state already is idle, so this call returns early: no Idle animation plays and
        // stateDuration keeps its serialized value, so the first Playing frame can pick a random
        // state at once.
        ChangeState(EnemyState.idle);
    }

    /// <summary>
    /// Runs exit logic, then enter logic, and stores the new state last. Asking for the current
    /// state does nothing, so timeInState is not reset and no duration is rolled; callers that need
    /// a restart reset timeInState themselves.
    /// </summary>
    public void ChangeState(EnemyState newState)
    {
        if (newState == state)
        {
            return;
        }

        // Exit states
        timeInState = 0;
        // Every exit case is empty; the timeInState reset above is the only shared exit step.
        switch (state)
        {
            case EnemyState.idle:
                break;

            case EnemyState.moveTowardsPlayer:
                break;

            case EnemyState.moveAwayFromPlayer:
                break;

            case EnemyState.moveRandom:
                break;

            case EnemyState.attack:
                break;

            case EnemyState.stunned:
                break;

            case EnemyState.knockedback:
                break;
            case EnemyState.yarned:
                break;

            case EnemyState.dead:
                break;
        }

        // Enter states
        switch (newState)
        {
            case EnemyState.idle:
                stateDuration = Random.Range(idleDuration.x, idleDuration.y);
                anim.Play("Idle");
                break;

            case EnemyState.moveTowardsPlayer:
                stateDuration = Random.Range(moveTowardsDuration.x, moveTowardsDuration.y);
                anim.Play("Walk");
                break;

            case EnemyState.moveAwayFromPlayer:
                stateDuration = Random.Range(moveAwayDuration.x, moveAwayDuration.y);
                anim.Play("Walk");
                break;

            case EnemyState.moveRandom:
                stateDuration = Random.Range(moveRandomDuration.x, moveRandomDuration.y);
                randomPos = GetRandomPosition();
                anim.Play("Walk");
                break;

            // No stateDuration is set: attack ends through LandAttack, which TryAttack schedules.
            case EnemyState.attack:
                anim.Play("Attack");
                break;

            case EnemyState.stunned:
                newStateStunned();
                // CancelInvoke drops a pending LandAttack, so an interrupted charge never lands.
                CancelInvoke();
                break;

            case EnemyState.knockedback:
                anim.Play("Hurt");
                CancelInvoke();
                break;

            case EnemyState.yarned:
                anim.Play("Hurt Yarn");
                CancelInvoke();
                break;
            case EnemyState.dead:
                anim.Play("Death");
                // Disabling the collider stops physics contact while the death animation plays.
                GetComponent<Collider2D>().enabled = false;
                shake.StartShakeAdv(shakeDuration, shakeFrequency, shakeMagnitude);
                break;
        }

        state = newState;
    }

    /// <summary>
    /// Subclass hook for the stun animation; EnemyAiBoss plays "Stun" instead.
    /// </summary>
    protected virtual void newStateStunned()
    {
        anim.Play("Hurt");
    }

    /// <summary>
    /// Resetting timeInState matters when the enemy is already stunned: ChangeState then returns
    /// early, and without the reset a repeat stun would not extend the stun.
    /// </summary>
    public virtual void Stun()
    {
        if (state == EnemyState.dead)
        {
            return;
        }
        timeInState = 0;
        ChangeState(EnemyState.stunned);
    }

    public virtual void Knockback()
    {
        if (state == EnemyState.dead)
        {
            return;
        }
        timeInState = 0;
        ChangeState(EnemyState.knockedback);
    }

    public virtual void Yarn()
    {
        if (state == EnemyState.dead)
        {
            return;
        }
        timeInState = 0;
        ChangeState(EnemyState.yarned);
    }

    /// <summary>
    /// The offset is from the enemy's current position, not its spawn, so repeated random moves can
    /// drift.
    /// </summary>
    private Vector3 GetRandomPosition()
    {
        Vector3 result = transform.position;
        result.x += Random.Range(minRandom.x, maxRandom.x);
        result.y += Random.Range(minRandom.y, maxRandom.y);

        return result;
    }

    /// <summary>
    /// Each check is a fresh draw, and a later check runs only if the earlier ones fail; if all
    /// fail, idle is kept. With defaults and health above 3: away 0.2, idle 0.8*0.1 = 0.08, random
    /// 0.8*0.9*0.2 = 0.144, towards 0.8*0.9*0.8*0.5 = 0.288, and the fallback idle another 0.288.
    /// </summary>
    private void ChangeToRandomState()
    {
        EnemyState newState = EnemyState.idle;

        float chanceToMoveAway = chanceMoveAway;
        if (health.health <= hurtTreshold)
        {
            chanceToMoveAway = chanceMoveAwayHurt;
        }

        if (Random.Range(0f, 1f) < chanceToMoveAway)
        {
            newState = EnemyState.moveAwayFromPlayer;
        } else if (Random.Range(0f, 1f) < chanceIdle)
        {
            newState = EnemyState.idle;
        } else if (Random.Range(0f, 1f) < chanceMoveRandom)
        {
            newState = EnemyState.moveRandom;
        } else if (Random.Range(0f, 1f) < chanceMoveTowards)
        {
            newState = EnemyState.moveTowardsPlayer;
        }

        // If the draw equals the current state, ChangeState does nothing, so the expired timer
        // triggers another draw next frame.
        ChangeState(newState);
    }

    private void Update()
    {
        // While not Playing no AI runs; on GameOver the Idle animation is forced every frame.
        if (gameManager.state != GameManager.GameState.Playing)
        {
            if (gameManager.state == GameManager.GameState.GameOver)
            {
                anim.Play("Idle");
            }
            return;
        }

        if (state != EnemyState.attack)
        {
            // Faces the player by flipping on x, except during an attack so the swing direction
            // stays fixed.
            sprite.flipX = transform.position.x > player.transform.position.x;
        }
        timeInState += Time.deltaTime;

        if (state != EnemyState.knockedback &&
            state != EnemyState.yarned)
        {
            // The move handlers rebuild velocity every frame; knockedback and yarned keep theirs
            // so it can decay through SlowDown.
            rb.linearVelocity = Vector2.zero;
        }

        // Repeats every frame after death, but ChangeState ignores the repeat, so a dead enemy
        // only runs Dead().
        if (health.isDead)
        {
            ChangeState(EnemyState.dead);
        } else
        {
            // TryAttack runs before the switch, and attack has no handler, so an enemy that starts
            // charging stands still with zero velocity.
            TryAttack();
        }

        switch (state)
        {
            case EnemyState.idle: Idle(); break;
            case EnemyState.moveTowardsPlayer: MoveTowardsPlayer(); break;
            case EnemyState.moveAwayFromPlayer: MoveAwayFromPlayer(); break;
            case EnemyState.moveRandom: MoveRandom(); break;
            case EnemyState.stunned: Stunned(); break;
            case EnemyState.knockedback: Knockedback(); break;
            case EnemyState.yarned: Yarned(); break;
            case EnemyState.dead: Dead(); break;
        }
    }

    private void Idle()
    {
        if (timeInState > stateDuration)
        {
            ChangeToRandomState();
        }
    }

    private void MoveTowardsPlayer()
    {
        if (timeInState > stateDuration)
        {
            ChangeToRandomState();
            return;
        }

        Move(player.position);
    }
    
    private void MoveAwayFromPlayer()
    {
        if (timeInState > stateDuration)
        {
            ChangeToRandomState();
            return;
        }

        // The flee direction is the vector from the player to the enemy, normalized so the speed
        // stays constant.
        rb.linearVelocity = (transform.position - player.transform.position).normalized * speed;
    }

    private void MoveRandom()
    {
        if (timeInState > stateDuration)
        {
            ChangeToRandomState();
            return;
        }

        // Getting within distanceToChangeDirection of the target ends the move early.
        if (Vector3.Distance(randomPos, transform.position) <= distanceToChangeDirection)
        {
            ChangeToRandomState();
            return;
        }
        
        Move(randomPos);
    }

    private void Move(Vector3 targetPos)
    {
        rb.linearVelocity = (targetPos - transform.position).normalized * speed;
    }

    private bool WithinRangeOfPlayer()
    {
        return Vector3.Distance(transform.position, player.position) <= attackRange;
    }

    /// <summary>
    /// The countdown and the attack check never run in the same frame: the frame the cooldown
    /// reaches zero still returns, so the earliest new attack is on the next frame.
    /// </summary>
    private void TryAttack()
    {
        if (currentAttackCooldown > 0)
        {
            currentAttackCooldown -= Time.deltaTime;
            return;
        }

        // moveAwayFromPlayer is excluded so a fleeing enemy never turns to attack.
        if (state == EnemyState.attack ||
            state == EnemyState.stunned ||
            state == EnemyState.knockedback ||
            state == EnemyState.yarned ||
            state == EnemyState.dead ||
            state == EnemyState.moveAwayFromPlayer)
        {
            return;
        }

        if (!WithinRangeOfPlayer())
        {
            return;
        }
        ChangeState(EnemyState.attack);
        // Invoke uses scaled time, so a pause with timeScale 0 also holds the charge.
        Invoke("LandAttack", attackChargeup);
    }

    private void LandAttack()
    {
        // Guards against the state changing during the charge, for example to dead, which does not
        // cancel the Invoke.
        if (state != EnemyState.attack)
        {
            return;
        }
        if (WithinRangeOfPlayer())
        {
            // Hit the player
            PlayHitSfx(true);
            player.GetComponent<Health>().Damage(damage);
            // The cooldown is set only on a hit; after a miss the enemy can attack again as soon
            // as it is back in range.
            currentAttackCooldown = attackCooldown;
        } else
        {
            PlayHitSfx(false);
        }

        ChangeToRandomState();
    }

    /// <summary>
    /// The base version plays a sound only on a hit; the boss override reacts to every landing.
    /// </summary>
    protected virtual void PlayHitSfx(bool hasHit)
    {
        if (hasHit)
        {
            SoundManager.instance.PlaySound("Hit on player");
        }
    }

    private void Stunned()
    {
        if (timeInState >= stunDuration)
        {
            ChangeToRandomState();
        }
    }

    private void SlowDown()
    {
        // Multiplies velocity by (1 - deltaTime * friction) each frame: friction 1 at 0.02 s keeps
        // 98% of the velocity per frame.
        rb.linearVelocity = rb.linearVelocity * (1 - Time.deltaTime * friction);
    }

    private void Knockedback()
    {
        // ChangeToRandomState ends the state, but SlowDown still runs on that frame.
        if (timeInState >= knockbackDuration)
        {
            ChangeToRandomState();
        }
        SlowDown();
    }

    private void Yarned()
    {
        if (timeInState >= yarnedDuration)
        {
            ChangeToRandomState();
        }
        SlowDown();
    }

    private void Dead()
    {
        // Waits deadDuration for the death animation before removal.
        if (timeInState < deadDuration)
        {
            return;
        }
        SlowDown();
        // Decrements GameManager's enemy count once; Destroy takes effect at the end of the frame,
        // so Update does not reach this again.
        gameManager.RemoveEnemy();
        Destroy(gameObject);
    }

    public enum EnemyState
    {
        idle,
        moveTowardsPlayer,
        moveAwayFromPlayer,
        moveRandom,
        attack,
        stunned,
        knockedback,
        yarned,
        dead
    }
}
