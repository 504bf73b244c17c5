/*
 * Boss variant of EnemyAi: it ignores stuns and knockbacks, turns a yarn hit into a stun, and
 * replaces the stun animation and the attack feedback.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnemyAiBoss : EnemyAi
{    
    
    [Header("Boss Camera Shake Settings")]
    [SerializeField]
    public float shakeHitDuration = 0.5f;
    [SerializeField]
    public float shakeHitFrequency = 0.01f;
    [SerializeField]
    public float shakeHitMagnitude = 0.25f;

    [SerializeField]
    public float shakeWalkDuration = 0.5f;
    [SerializeField]
    public float shakeWalkFrequency = 0.01f;
    [SerializeField]
    public float shakeWalkMagnitude = 0.25f;

    public override void Stun()
    {
        
    }

    public override void Knockback()
    {
        
    }

    public override void Yarn()
    {
        // Calls base.Stun, so yarn puts the boss in stunned for stunDuration with the "Stun"
        // animation instead of yarned.
        base.Stun();
    }

    protected override void newStateStunned()
    {
        anim.Play("Stun");
    }

    protected override void PlayHitSfx(bool hasHit)
    {
        // hasHit is ignored: the camera shake and the boss sound play on every landed attack, hit
        // or miss.
        CameraShake.instance.StartShakeAdv(shakeHitDuration, shakeHitFrequency, shakeHitMagnitude);
        SoundManager.instance.PlaySound("Hit from boss");
    }
}
