/*
 * Runs the player's melee combo and yarn reload. Each frame, while the game is Playing and the
 * player is not damaged, reloading, dead or mid-attack, it reads attack and reload input from the
 * InputController. An attack starts a cooldown, puts the Player in Attack, spends one durability
 * and schedules HitAttack after a short delay. HitAttack damages enemies in a box ahead of the
 * player, returns the Player to Idle and advances the combo counter. A reload holds the Player in
 * Reload for a fixed time, then restores full durability and the yarn image.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Player))]
public class PlayerAttack : MonoBehaviour
{
    /// <summary>
    /// PlayerMovement sets this to 1 or -1 from horizontal input. It flips the sprite and moves the
    /// hit box one unit to that side.
    /// </summary>
    public float attackDir = 1;

    InputController input;

    Camera cam;
    Player player;
    GameManager gameManager;

    [SerializeField]
    Sprite[] yarnStates;

    [SerializeField]
    Image yarn;

    [SerializeField]
    float maxTimeBetweenAttacksInCombos = 1;

    SpriteRenderer sprite;

    [SerializeField]
    LayerMask enemyLayers;

    [SerializeField]
    Vector2 attackSize = Vector2.one;

    [SerializeField]
    int damage = 1;

    [SerializeField]
    float coolDown;
    [SerializeField]
    float range;

    [SerializeField]
    int maxDurability = 6;

    [SerializeField]
    float reloadDuration = 1;
    [SerializeField]
    float knockbackForce = 1;
    [SerializeField]
    int maxComboLength =3;
    [SerializeField] float attackDamageDelay = 0.1f;

    /// <summary>
    /// This only ticks down inside AttemptAttack, which Update skips while the player is attacking,
    /// reloading, damaged or dead, so the cooldown pauses in those states.
    /// </summary>
    float coolDownLeft;

    /// <summary>
    /// This is the zero-based index of the hit that lands next. The Player is given it plus one.
    /// </summary>
    [Header("Debug"), SerializeField]
    int currentAttack;
    [SerializeField]
    float timeSinceLastAttack;


    [SerializeField]
    int durability;

    private void Start()
    {
        cam = Camera.main;
        player = GetComponent<Player>();
        gameManager = GameManager.instance;
        input = GetComponent<InputController>();
        durability = maxDurability;
        sprite = GetComponentInChildren<SpriteRenderer>();
    }

    private void Update()
    {
        // Moving breaks the combo, so the next attack starts again from the first hit.
        if(player.state == Player.PlayerState.Move)
        {
            currentAttack = 0;
        }
        if (!canAttackOrReload())
        {
            return;
        }
        AttemptAttack();
        AttemptReload();
    }

    /// <summary>
    /// Four sprites cover the durability range: 0 or less uses [0], 1–2 uses [1], 3–4 uses [2] and
    /// 5 or more uses [3]. With maxDurability 6, a full yarn shows [3].
    /// </summary>
    void UpdateUi()
    {
        if(durability <= 0)
        {
            yarn.sprite = yarnStates[0];
        }
        else if (durability <= 2)
        {
            yarn.sprite = yarnStates[1];
        }
        else if (durability <= 4)
        {
            yarn.sprite = yarnStates[2];
        }
        else
        {
            yarn.sprite = yarnStates[3];
        }
    }

    bool canAttackOrReload()
    {
        if(gameManager.state != GameManager.GameState.Playing)
        {
            return false;
        }

        switch (player.state)
        {
            case Player.PlayerState.Damage:
                return false;
            case Player.PlayerState.Reload:
                return false;
            case Player.PlayerState.Dead:
                return false;
            case Player.PlayerState.Attack:
                return false;
            default:
                return true;
        }
    }

    void AttemptAttack()
    {
        // The combo timer only runs once a hit has landed. With a 1-second gap, waiting longer
        // than that resets the combo to the first hit.
        if(currentAttack > 0)
        {
            timeSinceLastAttack += Time.deltaTime;

            if(timeSinceLastAttack > maxTimeBetweenAttacksInCombos)
            {
                currentAttack = 0;
            }
        }
        // A frame spent on cooldown returns early, so attack input pressed during the cooldown is
        // dropped, not queued.
        if(coolDownLeft > 0)
        {
            coolDownLeft -= Time.deltaTime;
            return;
        }
        if (!input.attack)
        {
            return;
        }
        if(durability <= 0)
        {
            return;
        }
        Attack();
    }

    void Attack()
    {
        // With maxComboLength 3, hits 0, 1 and 2 play in order, and the fourth press starts again
        // at 0.
        if(currentAttack >= maxComboLength)
        {
            currentAttack = 0;
        }

        coolDownLeft = coolDown;
        player.currentAttack = currentAttack + 1;
        player.ChangeState(Player.PlayerState.Attack);
        SoundManager.instance.PlaySound("Enemy Windup");

        sprite.flipX = attackDir < 0;

        // HitAttack runs later, so durability has already been reduced when it checks it. The hit
        // that spends the last durability therefore sees 0.
        Invoke("HitAttack", attackDamageDelay);
        durability--;
        UpdateUi();
    }

    void HitAttack()
    {
        bool isHit = false;
        foreach (Collider2D item in GetEnemies())
        {
            isHit = true;

            item.GetComponent<Health>().Damage(damage);

            // Only the hit that used the last durability reaches this branch, because
            // AttemptAttack refuses to attack at 0. It knocks enemies back and calls Yarn.
            // Otherwise the third hit of a combo (index 2) knocks back, and every other hit stuns.
            if(durability <= 0)
            {
                item.GetComponent<Rigidbody2D>().AddForce(new Vector2(attackDir, 0) * knockbackForce, ForceMode2D.Impulse);
                item.GetComponent<EnemyAi>().Yarn();
            }
            else if (currentAttack == 2)
            {
                item.GetComponent<Rigidbody2D>().AddForce(new Vector2(attackDir, 0) * knockbackForce, ForceMode2D.Impulse);
                item.GetComponent<EnemyAi>().Knockback();
            }
            else
            {
                item.GetComponent<EnemyAi>().Stun();
            }
                
        }
        if (isHit) { SoundManager.instance.PlaySound("Hit on enemy"); }

        // Ending the Attack state here is what allows the next attack and movement again; a hurt
        // taken during the delay runs out on its own timer.
        if (player.state == Player.PlayerState.Attack)
        {
            player.ChangeState(Player.PlayerState.Idle);
        }
        // The counter advances only when the hit resolves, so the next Attack sees the updated
        // index and wraps it if needed.
        currentAttack++;
        timeSinceLastAttack = 0;
    }

    void AttemptReload()
    {
        if (!input.reload)
        {
            return;
        }

        // Reload input is ignored while durability is already full.
        if(durability == maxDurability)
        {
            return;
        }
        StartReload();
    }

    void StartReload()
    {
        player.ChangeState(Player.PlayerState.Reload);
        SoundManager.instance.PlaySound("Knitting");
        Invoke("EndReload", reloadDuration);
    }

    void EndReload()
    {
        durability = maxDurability;
        UpdateUi();
        // The Player only returns to Idle if it is still in Reload, so a Damage or Dead state set
        // during the reload is kept.
        if (player.state == Player.PlayerState.Reload)
        {
            player.ChangeState(Player.PlayerState.Idle);
        }
    }

    Collider2D[] GetEnemies()
    {
        // The box is centred one unit from the player in attackDir, with size attackSize, no
        // rotation, and only enemyLayers counted. HitAttack reads Health and EnemyAi from each
        // collider found.
        return Physics2D.OverlapBoxAll(new Vector2(transform.position.x, transform.position.y) + new Vector2(attackDir,0), attackSize, 0, enemyLayers);
    }
}
