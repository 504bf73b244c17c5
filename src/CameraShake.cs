/*
 * Exposes the first Shake of this kind as a global instance; a later copy removes only its own
 * component, not its GameObject.
 */
using UnityEngine;

public class CameraShake : Shake
{
    public static CameraShake instance;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this);
        }
    }
}
