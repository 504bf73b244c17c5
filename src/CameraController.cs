/*
 * Eases the camera towards a target every physics step, on x and on y unless locked, and never
 * scrolls left.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    [SerializeField] private float lerp = 1;
    [SerializeField] private bool lockYPosition = true;
    [SerializeField] public Transform followTarget;

    private void FixedUpdate()
    {
        if (!followTarget)
        {
            return;
        }
        Vector3 newPosition = followTarget.position;

        // Pins the camera at z = -10 whatever the target's depth.
        newPosition.z = -10;

        if (lockYPosition)
        {
            newPosition.y = transform.position.y;
        }

        // Clamps x so the camera only moves right; a target behind it leaves x unchanged.
        if (newPosition.x < transform.position.x)
        {
            newPosition.x = transform.position.x;
        }

        // Moves a fraction fixedDeltaTime * lerp of the gap each step: with lerp 1 and a 0.02 s
        // step the camera covers 2% of the remaining distance.
        newPosition = Vector3.Lerp(transform.position, newPosition, Time.fixedDeltaTime * lerp);

        transform.position = newPosition;
    }
}
