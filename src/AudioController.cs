/*
 * A singleton that lives across scene loads and plays one looping background track plus any number
 * of sound effects, all on its own GameObject. BGMPlay reuses a single music AudioSource.
 * SoundPlay either finds a pooled source for the clip or adds a new one, so the pool only grows.
 * Clips load from Resources under "Audio/" by name. Sound effects are skipped whenever
 * XmlOperation.IsUnVoise() returns true.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 背景音乐和音效
/// </summary>
public class AudioController : MonoBehaviour
{
    private static AudioController instance;

    public static AudioController Instance
    {
        get
        {
            // The first access creates the host object and its component, and keeps both across
            // scene loads. Every later access returns that same instance.
            if (instance == null)
            {
                GameObject audio = new GameObject("AudioController");
                instance = audio.AddComponent<AudioController>();
                DontDestroyOnLoad(audio);
            }
            return instance;
        }
    }

    private AudioSource musicSource;
    private List<AudioSource> soundSources = new List<AudioSource>();

    public void BGMPlay(string name, float volume = 1f)
    {
        if (musicSource == null)
        {
            musicSource = gameObject.AddComponent<AudioSource>();
        }
        musicSource.clip = Resources.Load<AudioClip>("Audio/" + name);
        musicSource.volume = volume;
        musicSource.loop = true;
        musicSource.Play();
    }

    public void BGMStop()
    {
        if (musicSource != null)
        {
            musicSource.Stop();
        }
    }

    public void SoundPlay(AudioName audioName, float volume = 1f, bool ignoreStop = false)
    {
        if (XmlOperation.IsUnVoise())
        {
            return;
        }
        string clipName = audioName.ToString();
        // 叠加的音效使用空闲的声道，否则重新播放同名音效
        AudioSource source = soundSources.Find(s => s.clip.name == clipName && (!ignoreStop || !s.isPlaying));
        if (source == null)
        {
            source = gameObject.AddComponent<AudioSource>();
            source.clip = Resources.Load<AudioClip>("Audio/" + clipName);
            soundSources.Add(source);
        }
        source.volume = volume;
        // Stopping before Play makes a reused source start again from the beginning of its clip.
        source.Stop();
        source.Play();
    }

    public void SoundStop(AudioName audioName)
    {
        string clipName = audioName.ToString();
        // Every pooled source with this clip is stopped, including the extra ones that overlapping
        // plays created.
        foreach (AudioSource source in soundSources)
        {
            if (source.clip.name == clipName)
            {
                source.Stop();
            }
        }
    }

    public void SoundAllPause()
    {
        // Only the effect sources are paused. The background music source is not in this list and
        // keeps playing.
        foreach (AudioSource source in soundSources)
        {
            source.Pause();
        }
    }
}
