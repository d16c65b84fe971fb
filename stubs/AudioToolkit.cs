// Stand-in for the audio toolkit library: a static AudioController that only keeps state (what was
// played, the music playing, pause, mute, category volumes) and the SingletonMonoBehaviour base.
using System.Collections.Generic;
using UnityEngine;

public static class AudioController
{
    // Every name given to Play, in order.
    public static readonly List<string> PlayedSounds = new List<string>();
    // Every name given to PlayMusic, in order.
    public static readonly List<string> PlayedMusic = new List<string>();
    public static readonly Dictionary<string, float> CategoryVolumes = new Dictionary<string, float>();

    // The music playing until it is stopped or replaced; null when none.
    public static string CurrentMusic { get; private set; }
    public static bool Paused { get; private set; }
    public static bool SoundMuted { get; private set; }

    static AudioController()
    {
        Engine.Resetting += Clear;
    }

    static void Clear()
    {
        PlayedSounds.Clear();
        PlayedMusic.Clear();
        CategoryVolumes.Clear();
        CurrentMusic = null;
        Paused = false;
        SoundMuted = false;
    }

    public static void Play(string audioID)
    {
        PlayedSounds.Add(audioID);
    }

    public static void Play(string audioID, Transform parentObj)
    {
        Play(audioID);
    }

    public static void PlayMusic(string audioID)
    {
        PlayedMusic.Add(audioID);
        CurrentMusic = audioID;
    }

    public static void StopMusic()
    {
        CurrentMusic = null;
    }

    public static bool IsPlaying(string audioID)
    {
        return audioID != null && audioID == CurrentMusic;
    }

    public static void PauseAll(float fadeOutTime)
    {
        Paused = true;
    }

    public static void UnpauseAll(float fadeInTime)
    {
        Paused = false;
    }

    public static void MuteSound(bool mute)
    {
        SoundMuted = mute;
    }

    public static void SetCategoryVolume(string name, float volume)
    {
        CategoryVolumes[name] = volume;
    }

    // A category never set is at full volume.
    public static float GetCategoryVolume(string name)
    {
        float volume;
        return CategoryVolumes.TryGetValue(name, out volume) ? volume : 1f;
    }
}

public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    static T _instance;

    static SingletonMonoBehaviour()
    {
        Engine.Resetting += () => _instance = null;
    }

    // The registered instance, else one found in the scene, else null.
    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
            }
            return _instance;
        }
    }

    public static T DoesInstanceExist()
    {
        return _instance != null ? _instance : null;
    }

    public static void SetSingletonAutoCreate(GameObject autoCreatePrefab)
    {
        _instance = autoCreatePrefab.GetComponent<T>();
    }

    protected virtual void Awake()
    {
        _instance = this as T;
    }
}
