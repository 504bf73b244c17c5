// Plays the engine's part: loads the Game scene built in code and feeds it typed commands, one a
// line, printing a status block after each.
using System;
using Object = UnityEngine.Object;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

// Invariant culture makes float.TryParse read 1.5 with a dot and the F2 output print dots,
// whatever the machine's locale.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
bool quit = false;
// The loop below ends once anything calls Application.Quit.
Application.quitting += () => quit = true;
GameScene.Register();
Engine.NewPlay("Game");
// One frame runs first so Start has run before the first status.
Engine.RunFrames(1);
Status();
string line;
// Ends at end of input or on quit; each accepted command prints status, anything else prints the
// help line.
while (!quit && (line = Console.ReadLine()) != null)
{
    if (Run(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
    {
        Status();
    } else
    {
        Console.WriteLine("Commands: wait N | move X Y | press KEY | release KEY (attack, reload, pause) | click start | menu | restart | quit | intro | skip");
    }
}

static bool Run(string[] words)
{
    // Fetched again for each command because a reload rebuilds the scene and replaces
    // GameScene.player.
    InputController input = GameScene.player.GetComponent<InputController>();
    if (words.Length == 2 && words[0] == "wait" && int.TryParse(words[1], out int frames))
    {
        Engine.RunFrames(frames);
    } else if (words.Length == 3 && words[0] == "move" && float.TryParse(words[1], out float x) && float.TryParse(words[2], out float y))
    {
        // move 0 0 becomes a Canceled phase, any other pair a Performed one carrying the vector,
        // so move 1 -1 gives (1, -1).
        input.OnMove(new InputAction.CallbackContext(x == 0 && y == 0 ? InputActionPhase.Canceled : InputActionPhase.Performed, new Vector2(x, y)));
    } else if (words.Length == 2 && (words[0] == "press" || words[0] == "release"))
    {
        // Keys carry no value: press is Started and release Canceled.
        var context = new InputAction.CallbackContext(words[0] == "press" ? InputActionPhase.Started : InputActionPhase.Canceled);
        Action<InputAction.CallbackContext> key = words[1] switch
        {
            "attack" => input.OnAttack,
            "reload" => input.OnReload,
            "pause" => input.OnPause,
            _ => null
        };
        if (key == null)
        {
            return false;
        }
        key(context);
    } else if (words.Length == 2 && words[0] == "click")
    {
        // The method groups bind to GameManager.instance and GameScene.intro as they are at this
        // call.
        Action button = words[1] switch
        {
            "start" => GameManager.instance.StartGame,
            "menu" => GameManager.instance.EnterMenu,
            "restart" => GameManager.instance.Restart,
            "quit" => GameManager.instance.Quit,
            "intro" => GameScene.intro.StartCinematic,
            "skip" => GameScene.intro.EnterMenu,
            _ => null
        };
        if (button == null)
        {
            return false;
        }
        button();
    } else
    {
        return false;
    }
    return true;
}

static void Status()
{
    string panels = string.Join(" ", GameScene.panels.Where(p => p.activeSelf).Select(p => p.name));
    // Triggers show only while the Load panel is active, and list every trigger set on the intro's
    // Animator since the scene was built.
    string intro = GameScene.panels[5].activeSelf ? string.Join(" ", GameScene.intro.GetComponent<Animator>().triggers) : "";
    // Only looping sources count as songs, so one-shot sounds stay out of this field.
    string song = string.Join(" ", Object.FindObjectsOfType<AudioSource>().Where(s => s.loop && s.isPlaying).Select(s => s.clip.name));
    Console.WriteLine($"time {Time.time:F2} | state {GameManager.instance.state} | panels {panels}{(intro == "" ? "" : " | intro " + intro)} | song {song} | camera x {Camera.main.transform.position.x:F2}");
    GameObject player = GameScene.player;
    PlayerHealth health = player.GetComponent<PlayerHealth>();
    // Hearts counts the active heart objects; the yarn sprite comes from the only Image under the
    // Game panel.
    Console.WriteLine($"  player {player.transform.position} {player.GetComponent<Player>().state} anim {player.GetComponentInChildren<Animator>().state}"
        + $" | hearts {health.hearts.Count(h => h.activeSelf)} | yarn {GameScene.panels[1].GetComponentInChildren<Image>().sprite?.name}");
    foreach (EnemyAi enemy in Object.FindObjectsOfType<EnemyAi>())
    {
        Console.WriteLine($"  {enemy.name} {enemy.transform.position} anim {enemy.GetComponentInChildren<Animator>().state} | health {enemy.GetComponent<Health>().health}");
    }
    foreach (var sound in AudioSource.played)
    {
        Console.WriteLine($"  sound {sound.clip} volume {sound.volume:F2} pitch {sound.pitch:F2}");
    }
    // Cleared so each sound played is printed once, in the status after it.
    AudioSource.played.Clear();
}
