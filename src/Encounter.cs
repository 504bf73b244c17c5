/*
 * Inspector data for one wave: GameManager spawns one random pick from each Spawn's
 * potentialSpawns at its spawnPoint, and playBossMusic switches to boss music.
 */
using UnityEngine;

[System.Serializable]
public class Encounter
{
    public Spawn[] spawns;
    public bool playBossMusic = false;
}

[System.Serializable]
public class Spawn
{
    public Transform spawnPoint;
    public GameObject[] potentialSpawns;
}
