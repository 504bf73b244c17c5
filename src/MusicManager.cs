/*
 * Plays one looping background track at a time. Awake spawns an AudioSource from audioPlayerPrefab
 * for each Song, stored in sources at the same index as in songs, and PlaySong stops every source
 * before starting the one whose name matches.
 */
using UnityEngine;

[System.Serializable]
public class Song
{
    public string name;
    public AudioClip clip;
    public float volume = 1;
}

public class MusicManager : MonoBehaviour
{
    public static MusicManager instance;
    public Song[] songs;
    private AudioSource[] sources;
    [SerializeField] private GameObject audioPlayerPrefab;
    public string currentlyPlaying { get; private set; }
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        } else
        {
            Destroy(this);
        }

        SpawnAudioPlayers();
    }

    private void SpawnAudioPlayers()
    {
        // sources is filled in songs order, so sources[i] holds songs[i]'s clip; PlaySong relies
        // on this pairing.
        sources = new AudioSource[songs.Length];

        int i = 0;
        foreach (Song song in songs)
        {
            AudioSource source = Instantiate(audioPlayerPrefab).GetComponent<AudioSource>();
            // Parenting under this object groups the players with the manager.
            source.transform.parent = transform;
            source.Stop();
            source.clip = song.clip;
            source.volume = song.volume;
            source.loop = true;
            source.gameObject.name = "Song player: " + song.name;
            sources[i] = source;
            i++;
        }
    }

    public void PlaySong(string name)
    {
        // Repeating the current name does nothing, so callers can request a song on every state
        // change without restarting it.
        if (name == currentlyPlaying)
        {
            return;
        }
        // Set before the lookup, so an unknown name still becomes currentlyPlaying: all music
        // stops, and repeating that name does nothing, not even the warning.
        currentlyPlaying = name;

        foreach (AudioSource source in sources)
        {
            source.Stop();
        }
        
        int i = 0;
        foreach (Song song in songs)
        {
            // Names are compared exactly, and the first match wins when names repeat.
            if (song.name == name)
            {
                sources[i].Play();
                return;
            }
            i++;
        }

        Debug.LogWarning("The song " + name + " was not found");
    }
}
