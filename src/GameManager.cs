/*
 * Runs the game flow. A singleton state machine over startup, menu, playing, paused, game over and
 * win swaps UI panels, music and Time.timeScale. While Playing, Update drives waves: when no
 * enemies remain, SpawnNextWave moves the arena anchor cameraFollow one distanceBetweenWaves
 * further right, spawns the next Encounter and counts its enemies, and each dying EnemyAi calls
 * RemoveEnemy. Between waves the camera follows the player until they reach the new arena, then
 * locks to the anchor. Running out of encounters switches to Win.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    /// <summary>
    /// Starts as Playing, so the first ChangeState in Start runs the Playing exit case, which hides
    /// uiGame.
    /// </summary>
    public GameState state { get; private set; } = GameState.Playing;
    
    [SerializeField] private GameState startState = GameState.MainMenu;
    [SerializeField] private string sceneName = "Game";
    [SerializeField] private Transform cameraFollow;
    [SerializeField] private Transform playerFollow;
    private CameraController cam;

    [SerializeField] private GameObject uiMenu;
    [SerializeField] private GameObject uiGame;
    [SerializeField] private GameObject uiLose;
    [SerializeField] private GameObject uiWin;
    [SerializeField] private GameObject uiPause;
    [SerializeField] private GameObject uiLoad;

    /// <summary>
    /// Used instead of startState until AntiIntro reports hasSeenIntro.
    /// </summary>
    [SerializeField] private GameState firstStartState = GameState.Startup;

    [SerializeField] private float distanceBetweenWaves = 20f;

    [SerializeField] public Encounter[] encounters;
    public bool inBossFight = false;

    /// <summary>
    /// True while the camera is held on cameraFollow; it starts true, so the first wave spawns
    /// without the player having to walk anywhere.
    /// </summary>
    private bool lockArena = true;
    /// <summary>
    /// Counts enemies from spawned waves plus AddEnemy calls; a new wave starts only when it is
    /// zero or below.
    /// </summary>
    private int enemyCount;
    /// <summary>
    /// Index of the next encounter to spawn, which is one past the arena the player is fighting in.
    /// </summary>
    private int currentWave;

    public enum GameState
    {
        Startup,
        MainMenu,
        Playing,
        Paused,
        GameOver,
        Win
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        } else
        {
            // Removes only this component, leaving the duplicate's GameObject in place.
            Destroy(this);
        }
    }

    private void Start()
    {
        // GetComponentInParent also searches the camera's own object, so the controller can sit on
        // the camera or on a parent.
        cam = Camera.main.GetComponentInParent<CameraController>();

        uiMenu.SetActive(false);
        uiGame.SetActive(false);
        uiLose.SetActive(false);

        // After a Restart the persistent AntiIntro already has the flag set, so reloads go
        // straight to startState.
        if (AntiIntro.instance.hasSeenIntro)
        {
            ChangeState(startState);
            return;
        }
        ChangeState(firstStartState);
    }

    private void Update()
    {
        if (state != GameState.Playing)
        {
            return;
        }
        if (!lockArena)
        {
            // Trace with distance 20: after the encounter at index 1 spawns, currentWave is 2 and
            // the anchor sits at x = 20; the camera follows the player until their x reaches (2 -
            // 1) * 20 = 20, then locks.
            if (playerFollow.position.x >= (currentWave - 1) * distanceBetweenWaves)
            {
                ChangeLockState(true);
            } else
            {
                // Until the player arrives, the enemy count is not checked, so neither the next
                // wave nor Win can trigger.
                return;
            }
        }
        if (enemyCount > 0)
        {
            return;
        }

        // Reached only with the arena locked and enemyCount at zero or below.
        SpawnNextWave();
    }

    private void SpawnNextWave()
    {
        // Out of normal encounters
        if (currentWave >= encounters.Length)
        {
            ChangeState(GameState.Win);
            return;
        }

        if (encounters[currentWave].playBossMusic)
        {
            MusicManager.instance.PlaySong("Villains Double Agent");
            // inBossFight stays set for the rest of the scene, so resuming from pause brings back
            // the boss music.
            inBossFight = true;
        }

        // First arena
        if (currentWave != 0)
        {
            // Unlocking hands the camera to the player so they can walk to the new arena; the
            // first wave is spawned with the camera already on the anchor.
            ChangeLockState(false);
        }
        // The anchor x is currentWave * distanceBetweenWaves, which matches the threshold Update
        // checks after the increment below.
        cameraFollow.position = new Vector3(currentWave * distanceBetweenWaves, cameraFollow.position.y, cameraFollow.position.z);
        foreach (Spawn spawn in encounters[currentWave].spawns)
        {
            // One prefab per Spawn, chosen uniformly; the integer Random.Range excludes its upper
            // bound, so indexes 0 to Length - 1 can be picked.
            Instantiate(spawn.potentialSpawns[Random.Range(0, spawn.potentialSpawns.Length)], spawn.spawnPoint.position, Quaternion.identity);
            enemyCount++;
        }
        currentWave++;
    }

    /// <summary>
    /// The camera target swap is skipped when the lock state is unchanged.
    /// </summary>
    private void ChangeLockState(bool newLockState)
    {
        if (newLockState == lockArena)
        {
            return;
        }
        if (newLockState)
        {
            cam.followTarget = cameraFollow;
        } else
        {
            cam.followTarget = playerFollow;
        }
        lockArena = newLockState;
    }

    public void RemoveEnemy()
    {
        enemyCount--;
    }

    public void AddEnemy()
    {
        enemyCount++;
    }

    /// <summary>
    /// Leaving a state hides its panel and entering one shows the new panel; a request for the
    /// current state is ignored.
    /// </summary>
    public void ChangeState(GameState newState)
    {
        if (state == newState)
        {
            return;
        }

        // Previous state
        switch (state)
        {
            case GameState.MainMenu:
                uiMenu.SetActive(false);
                break;

            case GameState.Startup:
                uiLoad.SetActive(false);
                break;

            case GameState.Playing:
                uiGame.SetActive(false);
                break;

            case GameState.Paused:
                uiPause.SetActive(false);
                // Leaving Paused restores normal time before any new state is entered; this is the
                // only place here that sets timeScale back to 1.
                Time.timeScale = 1;
                break;

            case GameState.GameOver:
                uiLose.SetActive(false);
                break;

            case GameState.Win:
                uiWin.SetActive(false);
                break;
        }

        // New state
        switch (newState)
        {
            case GameState.MainMenu:
                uiMenu.SetActive(true);
                MusicManager.instance.PlaySong("Heroes Magnus");
                break;

            case GameState.Startup:
                MusicManager.instance.PlaySong("Heroes Magnus");
                uiLoad.SetActive(true);
                break;

            case GameState.Playing:
                // MusicManager ignores a request for the song already playing, so resuming from
                // pause keeps the track going instead of restarting it.
                if (!inBossFight)
                {
                    MusicManager.instance.PlaySong("Heroes Top");
                } else
                {
                    MusicManager.instance.PlaySong("Villains Double Agent");
                }
                uiGame.SetActive(true);
                break;

            case GameState.Paused:
                uiPause.SetActive(true);
                // Freezes scaled time, which also holds Invoke timers and every timer in Update
                // code that adds Time.deltaTime.
                Time.timeScale = 0;
                break;

            case GameState.GameOver:
                MusicManager.instance.PlaySong("Heroes Daylight");
                uiLose.SetActive(true);
                break;

            case GameState.Win:
                MusicManager.instance.PlaySong("Heroes Terminus");
                uiWin.SetActive(true);
                break;
        }

        state = newState;
    }

    public void StartGame()
    {
        ChangeState(GameState.Playing);
    }

    public void Quit()
    {
        Debug.Log("Quit the game");
        // Application.Quit has no effect in the editor, so the log line is the only visible sign
        // there.
        Application.Quit();
    }

    public void Restart()
    {
        // Reloads the scene; AntiIntro survives through DontDestroyOnLoad, so the reload starts in
        // startState.
        SceneManager.LoadScene(sceneName);
    }

    public void EnterMenu()
    {
        ChangeState(GameState.MainMenu);
    }
}
