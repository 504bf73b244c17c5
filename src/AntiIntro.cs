/*
 * Keeps one persistent object whose hasSeenIntro flag lets GameManager.Start choose between
 * firstStartState and startState; the flag turns true right after the first startup, so a scene
 * reload skips the first-start path.
 */
using UnityEngine;

public class AntiIntro : MonoBehaviour
{
    public static AntiIntro instance { get; private set; }

    [HideInInspector] public bool hasSeenIntro;
    [SerializeField] private bool disableIntroInEngine;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            UnityEditorSetting();
            return;
        }
        Destroy(gameObject);
    }

    /// <summary>
    /// Conditional on UNITY_EDITOR, so the call in Awake is compiled out of player builds and the
    /// inspector switch only has an effect in the editor.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    private void UnityEditorSetting()
    {
        if (disableIntroInEngine)
        {
            hasSeenIntro = true;
        }
    }

    private void Start()
    {
        DontDestroyOnLoad(gameObject);
        // A zero-delay Invoke defers LateStart past the current Start calls, so GameManager.Start
        // on this first load still reads the flag as false.
        Invoke("LateStart", 0f);
    }

    private void LateStart()
    {
        hasSeenIntro = true;
    }
}
