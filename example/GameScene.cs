// The Game scene, built in code: it stands in for the scene asset, which is not written. Art and
// clips are blank placeholders. Private serialized fields are set by name, as the inspector would.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static class GameScene
{
    /// <summary>
    /// Layer numbers, not masks: 6 is the player's layer and goes to TouchDamage's playerLayer,
    /// while PlayerAttack gets the mask 1 &lt;&lt; 7 = 128 for enemies.
    /// </summary>
    public const int PlayerLayer = 6;
    public const int EnemyLayer = 7;

    /// <summary>
    /// Program reads these to send input and print status; Build assigns them again on each load of
    /// the scene, so a reload replaces them.
    /// </summary>
    public static GameObject player;
    public static GameObject[] panels;
    public static IntroCinematic intro;

    public static void Register()
    {
        // Build runs whenever the engine loads the scene named Game, on the first play and on each
        // reload.
        Engine.RegisterScene("Game", Build);
    }

    private static void Build()
    {
        // An empty object whose transform goes both to CameraController as followTarget and to
        // GameManager as cameraFollow, so the two share one target.
        var anchor = new GameObject("Arena anchor");
        var rig = new GameObject("Camera rig");
        rig.transform.position = new Vector3(0, 0, -10);
        // The camera child sits at local (0, 0), so it takes the rig's world position (0, 0, -10);
        // its MainCamera tag is what Camera.main looks up.
        GameObject camera = Child(rig, "Main Camera", 0, 0);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        Set(rig.AddComponent<CameraController>(), "followTarget", anchor.transform);
        // CameraShake is handed the camera child, not the rig, as its art transform.
        Set(rig.AddComponent<CameraShake>(), "art", camera.transform);

        new GameObject("Anti intro").AddComponent<AntiIntro>();
        // Marked as a prefab before its AudioSource is added, so it stays out of the scene and
        // gets no Awake; MusicManager and SoundManager both get this one object as their template.
        GameObject audioPlayer = Engine.Prefab(new GameObject("Audio player"));
        audioPlayer.AddComponent<AudioSource>();
        var songs = new List<Song>();
        foreach (string song in new[] { "Heroes Magnus", "Heroes Top", "Villains Double Agent", "Heroes Daylight", "Heroes Terminus" })
        {
            // A 60 s clip is 60 × 44100 = 2,646,000 stereo samples, which Create turns back into a
            // length of 60 s.
            songs.Add(new Song { name = song, clip = Clip(song, 60) });
        }
        Set(new GameObject("Music").AddComponent<MusicManager>(), "songs", songs.ToArray(), "audioPlayerPrefab", audioPlayer);
        var sounds = new List<Sound>();
        foreach (string sound in new[] { "Step", "Enemy Windup", "Hit on enemy", "Hit on player", "Hit from boss", "Knitting" })
        {
            // Each sound gets two 0.3 s clips, the second named with " 2" added, as in Step and
            // Step 2.
            sounds.Add(new Sound { name = sound, clips = new[] { Clip(sound, 0.3f), Clip(sound + " 2", 0.3f) } });
        }
        // SoundManager's sounds and sources take lists, not arrays, and sources starts empty.
        Set(new GameObject("Sound").AddComponent<SoundManager>(), "sounds", sounds, "audioPlayer", audioPlayer, "sources", new List<AudioSource>());

        var canvas = new GameObject("Canvas");
        // Index order matters: GameManager gets the panels by these indices, and Program reads
        // index 1 as the game panel and index 5 as the load panel.
        panels = new GameObject[6];
        string[] panelNames = { "Menu", "Game", "Lose", "Win", "Pause", "Load" };
        for (int i = 0; i < 6; i++)
        {
            panels[i] = Child(canvas, panelNames[i], 0, 0);
            // Only Menu, Game and Lose (i < 3) start active; Win, Pause and Load start hidden.
            panels[i].SetActive(i < 3);
        }
        // The intro and its Animator sit on the hidden Load panel, so the intro gets Awake only
        // once that panel is activated.
        intro = panels[5].AddComponent<IntroCinematic>();
        panels[5].AddComponent<Animator>();
        var hearts = new List<GameObject>();
        var heartsDisabled = new List<GameObject>();
        // Six hearts and six disabled hearts, one of each at every x from 0 to 5, so index i of
        // both lists shares one x.
        for (int i = 0; i < 6; i++)
        {
            hearts.Add(Child(panels[1], "Heart", i, 0));
            heartsDisabled.Add(Child(panels[1], "Heart disabled", i, 0));
        }

        player = new GameObject("Player") { tag = "Player", layer = PlayerLayer };
        Body(player);
        player.AddComponent<PlayerInput>();
        player.AddComponent<InputController>();
        player.AddComponent<Player>();
        Set(player.AddComponent<PlayerMovement>(), "speed", 3f);
        // Ordered from empty to full; the yarn image starts on index 3, full.
        var yarnStates = new[] { new Sprite("Yarn empty"), new Sprite("Yarn low"), new Sprite("Yarn half"), new Sprite("Yarn full") };
        // At local (0, 1) on the Game panel; it is the only Image under that panel, which is how
        // Status finds it.
        Image yarn = Child(panels[1], "Yarn", 0, 1).AddComponent<Image>();
        yarn.sprite = yarnStates[3];
        // enemyLayers is the mask 1 << 7 = 128, so only colliders on EnemyLayer match the attack
        // box of 1.5 by 1.5.
        Set(player.AddComponent<PlayerAttack>(), "yarnStates", yarnStates, "yarn", yarn, "enemyLayers", (LayerMask)(1 << EnemyLayer), "attackSize", new Vector2(1.5f, 1.5f), "coolDown", 0.2f, "damage", 1);
        Set(player.AddComponent<PlayerHealth>(), "hearts", hearts, "heartsDisabled", heartsDisabled);

        // Enemy and Runner differ only in name and speed, 1 against 1.5.
        GameObject enemy = Enemy("Enemy", 1f);
        GameObject runner = Enemy("Runner", 1.5f);
        // The boss is built like Enemy but with 12 as maxHealth, EnemyAiBoss in place of EnemyAi,
        // and a TouchDamage given the player's layer number.
        GameObject boss = Engine.Prefab(new GameObject("Boss") { layer = EnemyLayer });
        Body(boss);
        Set(boss.AddComponent<Health>(), "maxHealth", 12);
        boss.AddComponent<EnemyAiBoss>();
        Set(boss.AddComponent<TouchDamage>(), "playerLayer", PlayerLayer);

        GameObject manager = new GameObject("Game manager");
        // One call sets every GameManager field, starting in MainMenu with Startup as
        // firstStartState; the spawn points below are children of the manager at the origin, so
        // their x of 4 and 5, 24 and 25, and 45 are world positions about 20 apart, matching
        // distanceBetweenWaves, and only the third wave, the boss alone, asks for boss music.
        Set(manager.AddComponent<GameManager>(),
            "startState", GameManager.GameState.MainMenu, "firstStartState", GameManager.GameState.Startup,
            "sceneName", "Game", "distanceBetweenWaves", 20f, "cameraFollow", anchor.transform, "playerFollow", player.transform,
            "uiMenu", panels[0], "uiGame", panels[1], "uiLose", panels[2], "uiWin", panels[3], "uiPause", panels[4], "uiLoad", panels[5],
            "encounters", new[]
            {
                Wave(false, Point(manager, 4, 1, enemy), Point(manager, 5, -1, enemy)),
                Wave(false, Point(manager, 24, 1, enemy, runner), Point(manager, 25, -1, enemy, runner)),
                Wave(true, Point(manager, 45, 0, boss))
            });
    }

    private static GameObject Enemy(string name, float speed)
    {
        // Made a prefab before its parts are added, so none of its scripts awakes.
        GameObject enemy = Engine.Prefab(new GameObject(name) { layer = EnemyLayer });
        Body(enemy);
        enemy.AddComponent<Health>();
        Set(enemy.AddComponent<EnemyAi>(), "speed", speed);
        return enemy;
    }

    /// <summary>A body, a box collider, and an art child with sprite, animator and sorter that Shake moves.</summary>
    private static void Body(GameObject owner)
    {
        owner.AddComponent<Rigidbody2D>();
        owner.AddComponent<BoxCollider2D>();
        // Art sits at the owner's position and moves with it, while Shake gets only the art
        // transform.
        GameObject art = Child(owner, "Art", 0, 0);
        art.AddComponent<SpriteRenderer>();
        art.AddComponent<Animator>();
        art.AddComponent<LayerSorter>();
        Set(owner.AddComponent<Shake>(), "art", art.transform);
    }

    private static Encounter Wave(bool playBossMusic, params Spawn[] spawns)
    {
        return new Encounter { spawns = spawns, playBossMusic = playBossMusic };
    }

    private static Spawn Point(GameObject manager, float x, float y, params GameObject[] potentialSpawns)
    {
        // Each call adds a new Spawn point child under the manager.
        return new Spawn { spawnPoint = Child(manager, "Spawn point", x, y).transform, potentialSpawns = potentialSpawns };
    }

    private static GameObject Child(GameObject parent, string name, float x, float y)
    {
        var child = new GameObject(name);
        // Setting parent keeps the world position, so localPosition is set after it to place the
        // child at x, y relative to the parent.
        child.transform.parent = parent.transform;
        child.transform.localPosition = new Vector3(x, y, 0);
        return child;
    }

    private static AudioClip Clip(string name, float seconds)
    {
        // Length in samples is seconds × 44100, truncated: 0.3 s gives 13,230; two channels, not
        // streamed.
        return AudioClip.Create(name, (int)(seconds * 44100), 2, 44100, false);
    }

    /// <summary>Sets fields by name, as the inspector does: pairs of name and value.</summary>
    private static void Set(object target, params object[] pairs)
    {
        // Pairs must come as name then value in an even count; an odd count throws on pairs[i +
        // 1].
        for (int i = 0; i < pairs.Length; i += 2)
        {
            FieldInfo field = null;
            // GetField with DeclaredOnly looks at one class, so the loop climbs base types until
            // one declares the name, which reaches private fields of base classes; a name no class
            // declares runs type to null and throws.
            for (System.Type type = target.GetType(); field == null; type = type.BaseType)
            {
                field = type.GetField((string)pairs[i], BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            // The value's type must fit the field, which is why callers pass 3f, arrays and an
            // explicit LayerMask.
            field.SetValue(target, pairs[i + 1]);
        }
    }
}
