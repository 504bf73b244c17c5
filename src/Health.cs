/*
 * Tracks hit points for the player and enemies. Damage subtracts, shakes the object if it has a
 * Shake, and clamps to zero and calls Die when health runs out; Heal adds up to maxHealth. Once
 * dead, both are ignored.
 */
using UnityEngine;

public class Health : MonoBehaviour
{
    [SerializeField] private int maxHealth = 6;
    public int health { get; private set; }
    public bool isDead { get; private set; }
    private Shake shake;
    private bool useShake;
    
    public virtual void Start()
    {
        shake = GetComponent<Shake>();
        if (shake != null)
        {
            useShake = true;
        }
        // health is filled only here, so reads before Start see 0.
        health = this.maxHealth;
    }

    public virtual void Damage(int amount)
    {
        if (isDead)
        {
            return;
        }
        this.health -= amount;
        if (useShake)
        {
            shake.StartShake();
        }
        // Example: health 2 and Damage(5) give -3, which is clamped to 0 before Die runs.
        if (this.health > 0)
        {
            return;
        }
        this.health = 0;
        this.Die();
    }

    public virtual void Heal(int amount)
    {
        if (isDead)
        {
            return;
        }
        this.health += amount;
        if (this.health <= this.maxHealth)
        {
            // Example: maxHealth 6, health 5 and Heal(3) reach 8, which is cut back to 6.
            return;
        }
        this.health = this.maxHealth;
    }

    /// <summary>
    /// Only sets the flag; EnemyAi polls isDead each frame to start its death state.
    /// </summary>
    public virtual void Die()
    {
        isDead = true;
    }
}
