/*
 * Plays named sounds through a pool of AudioSources. The first SoundManager becomes the static
 * instance. Start creates preWarmAmount players from the audioPlayer prefab as children. PlaySound
 * finds a Sound by exact name, picks a random clip with random volume and pitch within its ranges,
 * and plays it on the first idle source. When every source is busy, a new one is added, so the
 * pool grows but never shrinks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Sound
{
    public string name;
    public AudioClip[] clips;
    /// <summary>
    /// x and y are the lower and upper bounds passed to Random.Range.
    /// </summary>
    public Vector2 pitchVariation = new Vector2(.9f, 1.1f);
    public Vector2 volumeVariation = new Vector2(.9f, 1.1f);
}

public class SoundManager : MonoBehaviour
{
    public static SoundManager instance;

    [SerializeField] int preWarmAmount = 10;

    [SerializeField] List<Sound> sounds = new List<Sound>();

    [SerializeField] GameObject audioPlayer;

    [SerializeField]
    List<AudioSource> sources;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            // Destroy(this) removes only this component; its GameObject stays.
            Destroy(this);
        }
    }

    void Start()
    {
        for (int i = 0; i < preWarmAmount; i++)
        {
            AudioSource source = Instantiate(audioPlayer).GetComponent<AudioSource>();
            source.transform.parent = transform;
            sources.Add(source);
        }
    }

    public void PlaySound(string name)
    {
        Sound sound = null;
        foreach (Sound s in sounds)
        {
            if(name == s.name)
            {
                sound = s; break;
            }
        } 
        if(sound == null)
        {
            // An unknown name logs a warning and plays nothing.
            Debug.LogWarning("Clip " + name + " not found!");
            return;
        }

        AudioSource source = GetAudioSource();

        // The int overload of Random.Range excludes its upper bound, so any index from 0 to
        // Length-1 can be chosen.
        source.clip = sound.clips[UnityEngine.Random.Range(0, sound.clips.Length)];
        source.volume = UnityEngine.Random.Range(sound.volumeVariation.x, sound.volumeVariation.y);
        source.pitch = UnityEngine.Random.Range(sound.pitchVariation.x, sound.pitchVariation.y);
        source.Play();

    }

    AudioSource GetAudioSource()
    {
        foreach (AudioSource s in sources) {
            if (!s.isPlaying)
            {
                return s;
            }
        }
        AudioSource source = Instantiate(audioPlayer).GetComponent<AudioSource>();
        source.transform.parent = transform;
        sources.Add(source);
        return source;
    }
}
