/*
 * Damages the Health of an object on playerLayer, a layer index rather than a mask, once when a
 * collision begins.
 */
using UnityEngine;

public class TouchDamage : MonoBehaviour
{
    [SerializeField]
    int damage = 1;

    [SerializeField]
    int playerLayer;

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.layer != playerLayer)
        {
            return;
        }
        collision.gameObject.GetComponent<Health>().Damage(damage);
    }
}
