/*
 * Player health that ignores damage while the game is not Playing or during a short
 * invulnerability window after each accepted hit. An accepted hit puts the Player into Damage, and
 * death ends the game. After each change, one heart object per health point is shown and the
 * matching disabled hearts fill the rest.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerHealth : Health
{
    [SerializeField]
    public List<GameObject> hearts = new List<GameObject>();
    [SerializeField]
    public List<GameObject> heartsDisabled = new List<GameObject>();

    [SerializeField] float invulnerabilityTime = 1;

    GameManager gameManager;
    Player player;

    /// <summary>
    /// The window starts only after a hit is applied, so a hit that arrives while it runs is
    /// dropped entirely.
    /// </summary>
    float invulLeft;

    public override void Start()
    {
        gameManager = GameManager.instance;
        player = GetComponent<Player>();
        base.Start();
        UpdateUI();
    }

    private void Update()
    {
        if(invulLeft > 0)
        {
            invulLeft -= Time.deltaTime;
        }
    }

    public override void Damage(int amount)
    {
        if (invulLeft > 0) { return; }

        if (gameManager.state != GameManager.GameState.Playing) { return; }
        
        base.Damage(amount);
        UpdateUI();
        player.ChangeState(Player.PlayerState.Damage);

        invulLeft = invulnerabilityTime;
    }

    public override void Heal(int amount)
    {
        if (gameManager.state != GameManager.GameState.Playing) { return; }
        base.Heal(amount);
        UpdateUI();
    }

    public override void Die()
    {
        player.ChangeState(Player.PlayerState.Dead);
        gameManager.ChangeState(GameManager.GameState.GameOver);
    }

    public void UpdateUI()
    {
        // Slots are counted from 1. With health 2 and three slots, hearts 1–2 are on and heart 3
        // is off, while heartsDisabled shows only slot 3.
        int i = 1;
        foreach (GameObject item in hearts) 
        {
            item.SetActive(health >= i);
            i++;
        }
        i = 1;
        foreach (GameObject item in heartsDisabled)
        {
            item.SetActive(health < i);
            i++;
        }
    }

}
