/*
 * Tests drive the built Game scene frame by frame through Engine, then read back animator states,
 * shown panels, recorded sound plays, looping songs and console text. The constructor redirects
 * console output, starts a fresh play, seeds Random with 1 and clears the recorded plays before
 * one frame runs, so each test begins from the same start. The helpers stack: StartPlaying goes
 * through the menu into play, Alone pushes wave 0 away, Target brings one enemy back within reach,
 * and Swing and ClearWave move combat and waves forward.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

// The engine stand-in is global, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test begins a fresh play of the Game scene that the start builds and drives it as a player
/// would, through the input callbacks and the buttons' calls.
/// </summary>
public class GameTests
{
    private readonly StringWriter log = new StringWriter();

    public GameTests()
    {
        // Later asserts search log for warnings and messages the game prints.
        Console.SetOut(log);
        GameScene.Register();
        Engine.NewPlay("Game");
        // Seeding after NewPlay and before the first frame makes every test draw the same random
        // sequence.
        Random.InitState(1);
        // Cleared before the first frame, so the counts include sounds from that frame on.
        AudioSource.played.Clear();
        Engine.RunFrames(1);
    }

    private static GameManager Game => GameManager.instance;
    private static GameObject Hero => GameScene.player;
    private static InputController Input => Hero.GetComponent<InputController>();
    private static PlayerHealth HeroHealth => Hero.GetComponent<PlayerHealth>();

    private static void Key(Action<InputAction.CallbackContext> callback, bool down)
    {
        // Down sends Started and up sends Canceled; callers pass a handler such as Input.OnAttack.
        callback(new InputAction.CallbackContext(down ? InputActionPhase.Started : InputActionPhase.Canceled));
    }

    private static void Move(float x, float y)
    {
        // Performed carries the stick value, so Move(0, 0) is how the tests let go of movement.
        Input.OnMove(new InputAction.CallbackContext(InputActionPhase.Performed, new Vector2(x, y)));
    }

    private static Animator Anim(Component owner) => owner.GetComponentInChildren<Animator>();
    /// <summary>
    /// A play of "Step 2" also counts toward Count("Step"), so either clip name matches.
    /// </summary>
    private static int Count(string sound) => AudioSource.played.Count(p => p.clip == sound || p.clip == sound + " 2");
    /// <summary>
    /// Joins the clip names of looping sources that are playing: one song gives its name, silence
    /// gives an empty string.
    /// </summary>
    private static string Song() => string.Join(" ", Object.FindObjectsOfType<AudioSource>().Where(s => s.loop && s.isPlaying).Select(s => s.clip.name));
    /// <summary>
    /// Compared as whole arrays, so an assert also proves no other panel is active.
    /// </summary>
    private static string[] Shown() => GameScene.panels.Where(p => p.activeSelf).Select(p => p.name).ToArray();
    private static EnemyAi[] Enemies() => Object.FindObjectsOfType<EnemyAi>();
    private static int Hearts() => HeroHealth.hearts.Count(h => h.activeSelf);
    /// <summary>
    /// Tests compare this sprite's name with "Yarn full", "Yarn half" and "Yarn empty".
    /// </summary>
    private static string Yarn() => GameScene.panels[1].GetComponentInChildren<UnityEngine.UI.Image>().sprite.name;

    private static void Place(Component owner, float x, float y)
    {
        owner.transform.position = new Vector3(x, y, 0);
    }

    private static void StartPlaying()
    {
        Game.EnterMenu();
        Game.StartGame();
        Engine.RunFrames(1);
    }

    /// <summary>Playing, with wave 0 far away.</summary>
    private static void Alone()
    {
        StartPlaying();
        // Enemies() order comes from FindObjectsOfType, which Alone and Target rely on for indexes
        // 0 and 1.
        Place(Enemies()[0], 30, 5);
        Place(Enemies()[1], 30, -5);
    }

    /// <summary>Wave 0's first enemy one unit ahead of the player, the other far away.</summary>
    private static EnemyAi Target()
    {
        Alone();
        Place(Enemies()[0], 1, 0);
        return Enemies()[0];
    }

    /// <summary>Waits out the cooldown, then presses attack until the hit has landed.</summary>
    private static void Swing()
    {
        Engine.RunFrames(11);
        Key(Input.OnAttack, true);
        Engine.RunFrames(1);
        // Released after one frame, like a tap.
        Key(Input.OnAttack, false);
        Engine.RunFrames(6);
    }

    private static void ClearWave(float nextArenaX)
    {
        foreach (EnemyAi enemy in Enemies())
        {
            // A single large hit per enemy, whatever its remaining health.
            enemy.GetComponent<Health>().Damage(99);
        }
        Engine.RunFrames(60);
        Place(Hero.transform, nextArenaX, 0);
        Engine.RunFrames(1);
    }

    [Fact]
    public void FirstStartShowsTheIntroThenTheMenu()
    {
        // No StartPlaying here: this checks the state the constructor leaves.
        Assert.Equal(GameManager.GameState.Startup, Game.state);
        Assert.Equal(new[] { "Load" }, Shown());
        Assert.Equal("Heroes Magnus", Song());
        // The intro's methods are called directly, so the trigger and the panel change are checked
        // without waiting on animation.
        GameScene.intro.StartCinematic();
        Assert.Equal(new[] { "StartCinematic" }, Anim(GameScene.intro).triggers);
        GameScene.intro.EnterMenu();
        Assert.Equal(new[] { "Menu" }, Shown());
    }

    [Fact]
    public void PlayFromTheMenuSpawnsWaveZeroAndMenuGoesBack()
    {
        StartPlaying();
        Assert.Equal(new[] { "Game" }, Shown());
        Assert.Equal("Heroes Top", Song());
        // Wave 0 stands at x 4 and 5.
        Assert.Equal(new[] { 4f, 5f }, Enemies().Select(e => e.transform.position.x));
        Game.EnterMenu();
        Assert.Equal(new[] { "Menu" }, Shown());
    }

    [Fact]
    public void MoveWalksFacesAndSteps()
    {
        StartPlaying();
        Move(1, 0);
        Engine.RunFrames(1);
        // An input of 1 gives a velocity of 3.
        Assert.Equal(3, Hero.GetComponent<Rigidbody2D>().linearVelocity.x);
        Assert.Equal("walk", Anim(Hero.transform).state);
        // The first walking frame plays one Step; 44 more frames bring the count to 2, so steps
        // repeat on a timer rather than every frame.
        Assert.Equal(1, Count("Step"));
        Move(-1, 0);
        Engine.RunFrames(44);
        Assert.True(Hero.GetComponentInChildren<SpriteRenderer>().flipX);
        Assert.Equal(2, Count("Step"));
        Move(0, 0);
        Engine.RunFrames(1);
        Assert.Equal("Idle", Anim(Hero.transform).state);
        // Vector2 == is exact here, so the velocity must be exactly zero.
        Assert.Equal(Vector2.zero, Hero.GetComponent<Rigidbody2D>().linearVelocity);
    }

    [Fact]
    public void AttackCombosStunThenKnockBack()
    {
        EnemyAi enemy = Target();
        Swing();
        // The first hit only stuns: Hurt, and no velocity.
        Assert.Equal("Hurt", Anim(enemy).state);
        Assert.Equal(Vector2.zero, enemy.GetComponent<Rigidbody2D>().linearVelocity);
        Swing();
        Swing();
        // By the third swing the enemy moves right, away from the player.
        Assert.True(enemy.GetComponent<Rigidbody2D>().linearVelocity.x > 0);
        Assert.Equal(new[] { "Attack 1", "Attack 2", "Attack 3" }, Anim(Hero.transform).played.Where(s => s.StartsWith("Attack")));
        Assert.Equal(3, enemy.GetComponent<Health>().health);
        // Every swing plays a windup and, on a hit, the hit sound.
        Assert.Equal(3, Count("Enemy Windup"));
        Assert.Equal(3, Count("Hit on enemy"));
        Assert.Equal("Yarn half", Yarn());
    }

    [Fact]
    public void ReloadKnitsTheYarnFullButNotAtFullYarn()
    {
        StartPlaying();
        // At full yarn a reload press plays no Knitting; the two swings spend yarn so the next
        // press knits.
        Key(Input.OnReload, true);
        Engine.RunFrames(1);
        Assert.Equal(0, Count("Knitting"));
        Key(Input.OnReload, false);
        Swing();
        Swing();
        Key(Input.OnReload, true);
        Engine.RunFrames(1);
        Key(Input.OnReload, false);
        Assert.Equal("Reloading", Anim(Hero.transform).state);
        Assert.Equal(1, Count("Knitting"));
        Assert.Equal("Yarn half", Yarn());
        // 55 frames are enough for the knit to finish: the image returns to full and the player to
        // Idle.
        Engine.RunFrames(55);
        Assert.Equal("Yarn full", Yarn());
        Assert.Equal("Idle", Anim(Hero.transform).state);
    }

    [Fact]
    public void PauseStopsTimeAndResumeKeepsTheSong()
    {
        StartPlaying();
        Key(Input.OnPause, true);
        // Pausing goes through the input callback; Time.time standing still and the enemy not
        // moving over 20 frames show time has stopped.
        Engine.RunFrames(1);
        Assert.Equal(new[] { "Pause" }, Shown());
        Vector3 before = Enemies()[0].transform.position;
        float time = Time.time;
        Engine.RunFrames(20);
        Assert.Equal(time, Time.time);
        Assert.Equal(before.x, Enemies()[0].transform.position.x);
        // Cleared so the last assert proves that resuming plays no sound and does not restart the
        // song.
        AudioSource.played.Clear();
        Game.StartGame();
        Assert.Equal(new[] { "Game" }, Shown());
        Assert.Equal(1, Time.timeScale);
        Assert.Equal("Heroes Top", Song());
        Assert.Empty(AudioSource.played);
    }

    [Fact]
    public void EnemyWalksWindsUpAndLandsItsHitThenDiesAndIsRemoved()
    {
        StartPlaying();
        // 100 frames give the first enemy time to start walking toward the player.
        Engine.RunFrames(100);
        Assert.Contains("Walk", Anim(Enemies()[0]).played);
        Place(Enemies()[1], 30, 5);
        // Forcing idle and then putting it half a unit away makes the next frame start its attack.
        Enemies()[0].ChangeState(EnemyAi.EnemyState.idle);
        Place(Enemies()[0], 0.5f, 0);
        Engine.RunFrames(1);
        Assert.Equal("Attack", Anim(Enemies()[0]).state);
        Engine.RunFrames(55);
        Assert.Equal(1, Count("Hit on player"));
        // One landed hit takes the player from 6 hearts to 5.
        Assert.Equal(5, Hearts());

        EnemyAi enemy = Enemies()[0];
        enemy.GetComponent<Health>().Damage(6);
        Engine.RunFrames(1);
        Assert.Equal("Death", Anim(enemy).state);
        Assert.False(enemy.GetComponent<Collider2D>().enabled);
        Engine.RunFrames(55);
        // Compares true once the object has been destroyed, as with Unity objects; the other enemy
        // of wave 0 remains.
        Assert.True(enemy == null);
        Assert.Single(Enemies());
    }

    [Fact]
    public void BossIgnoresStunAndKnockbackShakesOnItsHitsAndKeepsItsSongAfterPause()
    {
        StartPlaying();
        // Two cleared waves, with the player moved to 20 and then 40, bring in the boss wave,
        // which holds one enemy.
        ClearWave(20);
        ClearWave(40);
        EnemyAi boss = Enemies().Single();
        Assert.Equal("Villains Double Agent", Song());
        // Pausing and resuming must keep the boss song rather than switch back to Heroes Top.
        Key(Input.OnPause, true);
        Engine.RunFrames(1);
        Key(Input.OnPause, false);
        Game.StartGame();
        Assert.Equal("Villains Double Agent", Song());

        Place(boss, 41, 0);
        // Runs frames until the boss's hit sound plays, capped at 100 so a miss fails the assert
        // instead of looping forever.
        for (int i = 0; i < 100 && Count("Hit from boss") == 0; i++)
        {
            Engine.RunFrames(1);
        }
        Assert.Equal(1, Count("Hit from boss"));
        // A nonzero local camera offset right after the hit shows a shake has begun.
        Assert.True(Camera.main.transform.localPosition.magnitude > 0);

        Swing();
        Swing();
        Swing();
        // The boss loses health but never plays Hurt; only Yarn() puts it in Stun.
        Assert.Equal(9, boss.GetComponent<Health>().health);
        Assert.DoesNotContain("Hurt", Anim(boss).played);
        boss.Yarn();
        Assert.Equal("Stun", Anim(boss).state);
    }

    [Fact]
    public void PlayerHealthShowsHeartsHealsAndDiesToTheLosePanel()
    {
        StartPlaying();
        // 2 damage leaves 4 of 6 hearts, one heart per point of health.
        HeroHealth.Damage(2);
        Assert.Equal(4, Hearts());
        Assert.Equal("Hurt", Anim(Hero.transform).state);
        // Waiting 55 frames ends the hurt window, so the later damage counts.
        Engine.RunFrames(55);
        // Healing 5 from 4 stops at 6 hearts.
        HeroHealth.Heal(5);
        Assert.Equal(6, Hearts());
        HeroHealth.Damage(6);
        Assert.Equal(0, Hearts());
        Assert.Equal("Death", Anim(Hero.transform).state);
        Assert.Contains("Ded", log.ToString());
        Assert.Equal(new[] { "Lose" }, Shown());
        Assert.Equal("Heroes Daylight", Song());
    }

    [Fact]
    public void WavesWaitForTheirEnemiesAndTheArenaUntilTheWin()
    {
        StartPlaying();
        CameraController cam = Camera.main.GetComponentInParent<CameraController>();
        // AddEnemy raises the count of live enemies without spawning one, so clearing the wave and
        // walking to x 19 spawns nothing until RemoveEnemy lowers the count again.
        Game.AddEnemy();
        ClearWave(19);
        Assert.Empty(Enemies());
        Game.RemoveEnemy();
        Engine.RunFrames(2);
        // The next wave stands at 24 and 25, 20 units beyond wave 0's 4 and 5.
        Assert.Equal(new[] { 24f, 25f }, Enemies().Select(e => e.transform.position.x));
        Assert.Equal(Hero.transform, cam.followTarget);
        Place(Hero.transform, 20, 0);
        Engine.RunFrames(1);
        Assert.Equal(20, cam.followTarget.position.x);
        // Clearing the next two waves, with the player at 40 each time, ends in Win.
        ClearWave(40);
        ClearWave(40);
        Assert.Equal(GameManager.GameState.Win, Game.state);
        Assert.Equal(new[] { "Win" }, Shown());
        Assert.Equal("Heroes Terminus", Song());
    }

    [Fact]
    public void CameraClosesPartOfTheGapNeverLeftAtItsHeight()
    {
        // No StartPlaying: only the camera and a new target are involved.
        CameraController cam = Camera.main.GetComponentInParent<CameraController>();
        cam.followTarget = new GameObject("Target").transform;
        Place(cam.followTarget, 10, 5);
        Engine.RunFrames(1);
        Vector3 position = cam.transform.position;
        // In one frame x moves only part of the way toward the target's 10, while y stays 0 though
        // the target is at 5, and z stays -10.
        Assert.Equal(0.2, position.x, 5);
        Assert.Equal(new[] { 0f, -10f }, new[] { position.y, position.z });
        // A target to the left leaves x where it was, even after 5 frames.
        Place(cam.followTarget, -5, 0);
        Engine.RunFrames(5);
        Assert.Equal(position.x, cam.transform.position.x);
    }

    [Fact]
    public void RestartSkipsTheIntro()
    {
        // Two frames after Restart the game sits in MainMenu and exactly one AntiIntro exists.
        Game.Restart();
        Engine.RunFrames(2);
        Assert.Equal(GameManager.GameState.MainMenu, Game.state);
        Assert.Equal(new[] { "Menu" }, Shown());
        Assert.Single(Object.FindObjectsOfType<AntiIntro>());
    }

    [Fact]
    public void QuitLogsAndQuits()
    {
        bool quit = false;
        Action onQuit = () => quit = true;
        // Application.quitting is a static event, so the handler is removed right after the call.
        Application.quitting += onQuit;
        Game.Quit();
        Application.quitting -= onQuit;
        Assert.True(quit);
        Assert.Contains("Quit the game", log.ToString());
    }

    [Fact]
    public void MusicPlaysOneSongKeepsARepeatAndWarnsOfAnUnknownOne()
    {
        AudioSource.played.Clear();
        // Heroes Magnus already plays from startup, so asking for it again records no new play.
        MusicManager.instance.PlaySong("Heroes Magnus");
        Assert.Empty(AudioSource.played);
        MusicManager.instance.PlaySong("Heroes Top");
        Assert.Equal("Heroes Top", Song());
        // An unknown song stops the current one and logs a warning, leaving no looping source
        // playing.
        MusicManager.instance.PlaySong("Lullaby");
        Assert.Equal("", Song());
        Assert.Contains("Warning: The song Lullaby was not found", log.ToString());
    }

    [Fact]
    public void SoundsVaryOnPooledSourcesThatGrowOnlyWhenAllAreBusy()
    {
        Transform pool = SoundManager.instance.transform;
        Func<int> sources = () => Object.FindObjectsOfType<AudioSource>().Count(s => s.transform.parent == pool);
        AudioSource.played.Clear();
        SoundManager.instance.PlaySound("Step");
        // After 20 frames the Step source is free again; ten Knitting calls end with ten pooled
        // sources, and only the eleventh, with all ten busy, adds one.
        Engine.RunFrames(20);
        for (int i = 0; i < 10; i++)
        {
            SoundManager.instance.PlaySound("Knitting");
        }
        Assert.Equal(10, sources());
        SoundManager.instance.PlaySound("Knitting");
        Assert.Equal(11, sources());
        Assert.All(AudioSource.played, p => Assert.InRange(p.volume, 0.9f, 1.1f));
        Assert.All(AudioSource.played, p => Assert.InRange(p.pitch, 0.9f, 1.1f));
        // Two or more different volumes show the variation is random, not a fixed offset.
        Assert.True(AudioSource.played.Select(p => p.volume).Distinct().Count() > 1);
        SoundManager.instance.PlaySound("Meow");
        Assert.Contains("Warning: Clip Meow not found!", log.ToString());
    }

    [Fact]
    public void DamagedArtAndTheCameraShakeAndComeBackToRest()
    {
        StartPlaying();
        Engine.RunFrames(1);
        EnemyAi enemy = Enemies()[0];
        Transform art = Anim(enemy).transform;
        // One point of damage offsets the enemy's art, and the camera shake offsets the camera.
        enemy.GetComponent<Health>().Damage(1);
        CameraShake.instance.StartShakeAdv(0.5f, 0.01f, 0.25f);
        Assert.True(art.localPosition.magnitude > 0);
        Assert.True(Camera.main.transform.localPosition.magnitude > 0);
        // After 30 frames both offsets are back to exactly zero.
        Engine.RunFrames(30);
        Assert.Equal(0, art.localPosition.magnitude);
        Assert.Equal(0, Camera.main.transform.localPosition.magnitude);
    }

    [Fact]
    public void LowerSpritesDrawInFront()
    {
        StartPlaying();
        // The asserts match -100 times y, rounded: y 1.234 gives -123.4, which rounds to -123, and
        // the enemy at y -1 gets about 100.
        Place(Hero.transform, 0, 1.234f);
        Place(Enemies()[0], 4, -1);
        Engine.RunFrames(1);
        Assert.Equal(-123, Hero.GetComponentInChildren<SpriteRenderer>().sortingOrder);
        Assert.True(Enemies()[0].GetComponentInChildren<SpriteRenderer>().sortingOrder > 90);
    }

    [Fact]
    public void TouchingTheBossCostsHealth()
    {
        Alone();
        // Spawns a boss from the third encounter's first spawn choice at x 1.5 and walks the
        // player into it for 15 frames.
        Object.Instantiate(Game.encounters[2].spawns[0].potentialSpawns[0], new Vector3(1.5f, 0, 0), Quaternion.identity);
        Move(1, 0);
        Engine.RunFrames(15);
        // Hearts drop from 6 to 5 with no boss hit sound, so the loss comes from touching, not
        // from a boss attack.
        Assert.Equal(5, Hearts());
        Assert.Equal(0, Count("Hit from boss"));
    }

    [Fact]
    public void ComboWrapsAfterThreeAndRestartsAfterWalkingOrASecondIdle()
    {
        Alone();
        // Five swings give Attack 1, 2, 3, 1, 2, so the combo wraps after the third.
        for (int i = 0; i < 5; i++)
        {
            Swing();
        }
        // One frame of walking resets the combo, so the next swing is Attack 1.
        Move(1, 0);
        Engine.RunFrames(1);
        Move(0, 0);
        Swing();
        // Reloading and then 55 idle frames reset it again, giving another Attack 1.
        Key(Input.OnReload, true);
        Engine.RunFrames(55);
        Key(Input.OnReload, false);
        Engine.RunFrames(55);
        Swing();
        Assert.Equal(new[] { "Attack 1", "Attack 2", "Attack 3", "Attack 1", "Attack 2", "Attack 1", "Attack 1" }, Anim(Hero.transform).played.Where(s => s.StartsWith("Attack")));
    }

    [Fact]
    public void TheSwingThatSpendsTheLastYarnYarnsAndNoneFollows()
    {
        // Five swings at nothing spend yarn; the sixth, on a nearby enemy, spends the last.
        Alone();
        for (int i = 0; i < 5; i++)
        {
            Swing();
        }
        EnemyAi enemy = Enemies()[0];
        Place(enemy, 1, 0);
        Swing();
        Assert.Equal("Hurt Yarn", Anim(enemy).state);
        Assert.Equal("Yarn empty", Yarn());
        Swing();
        // Seven swings but six windups: the swing after the yarn runs out plays none.
        Assert.Equal(6, Count("Enemy Windup"));
    }

    [Fact]
    public void EnemyMissesALeftPlayerRestartsItsStunAndStaysDeadUntilRemovedOnce()
    {
        StartPlaying();
        EnemyAi enemy = Enemies()[0];
        Place(Enemies()[1], 30, 5);
        enemy.ChangeState(EnemyAi.EnemyState.idle);
        Place(enemy, 0.5f, 0);
        Engine.RunFrames(1);
        // The player leaves before the attack lands, so no hit sound plays and hearts stay at 6.
        Place(Hero.transform, -5, 0);
        Engine.RunFrames(55);
        Assert.Equal(0, Count("Hit on player"));
        Assert.Equal(6, Hearts());

        // A second Stun 20 frames into the first restarts it, so the enemy is still Hurt 40 frames
        // after the first.
        enemy.Stun();
        Engine.RunFrames(20);
        enemy.Stun();
        Engine.RunFrames(20);
        Assert.Equal("Hurt", Anim(enemy).state);

        enemy.GetComponent<Health>().Damage(6);
        Engine.RunFrames(1);
        // Once dead, Stun, Knockback and Yarn leave it in Death.
        enemy.Stun();
        enemy.Knockback();
        enemy.Yarn();
        Assert.Equal("Death", Anim(enemy).state);
        Engine.RunFrames(120);
        // After 120 frames it is gone and the other enemy of wave 0 remains.
        Assert.Single(Enemies());
    }

    [Fact]
    public void HealthEndsAtZeroAndDropsHitsInTheWindowOutsidePlayingAndAfterDeath()
    {
        StartPlaying();
        Health enemy = Enemies()[0].GetComponent<Health>();
        // 4 and then 3 damage end at 0, not below, and Heal does not bring a dead enemy back.
        enemy.Damage(4);
        enemy.Damage(3);
        Assert.Equal(0, enemy.health);
        Assert.True(enemy.isDead);
        enemy.Heal(3);
        Assert.Equal(0, enemy.health);

        // The second hit lands inside the hurt window and is dropped, so 6 becomes 5; waiting 55
        // frames ends the window.
        HeroHealth.Damage(1);
        HeroHealth.Damage(1);
        Assert.Equal(5, HeroHealth.health);
        Engine.RunFrames(55);
        // While Paused, damage is ignored.
        Game.ChangeState(GameManager.GameState.Paused);
        HeroHealth.Damage(1);
        Assert.Equal(5, HeroHealth.health);
        Game.StartGame();
        // 9 damage from 5 stops at 0, and a dead player refuses a change back to Idle.
        HeroHealth.Damage(9);
        Assert.Equal(0, HeroHealth.health);
        Hero.GetComponent<Player>().ChangeState(Player.PlayerState.Idle);
        Assert.Equal(Player.PlayerState.Dead, Hero.GetComponent<Player>().state);
    }
}
