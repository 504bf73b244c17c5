/*
 * Jitters the art transform to random offsets within a circle of the given magnitude. A new offset
 * is picked every frequency seconds until the duration ends, then the art returns to zero.
 * StartShake stops running shakes first, so restarts don't stack. StartShakeAdv doesn't, so
 * overlapping shakes can each move the art.
 */
using System.Collections;
using UnityEngine;

public class Shake : MonoBehaviour
{
    public float shakeDuration = .5f;
    public float shakeFrequency = .01f;
    public float shakeMagnitude = .25f;

    [SerializeField]
    Transform art;

    public void StartShake()
    {
        StopAllCoroutines();
        StartCoroutine(Shaking(shakeDuration, shakeFrequency, shakeMagnitude));
    }

    public void StartShakeAdv(float duration, float frequency, float magnitude)
    {
        StartCoroutine(Shaking(duration, frequency, magnitude));
    }

    IEnumerator Shaking(float duration, float frequency, float magnitude)
    {
        // The end time is fixed on the level clock. WaitForSeconds cannot wait less than one
        // frame, so a 0.01 frequency changes the offset once per frame.
        float timeUntilEnd = Time.timeSinceLevelLoad + duration;
        while (Time.timeSinceLevelLoad < timeUntilEnd) {

            art.localPosition = Random.insideUnitCircle * magnitude;

            yield return new WaitForSeconds(frequency);
        }
        // Back at rest, the centre the offsets are taken around.
        art.localPosition = Vector3.zero;
    }
}
