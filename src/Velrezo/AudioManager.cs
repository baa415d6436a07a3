/*
 * Builds one persistent root object holding a background-music group and a sound-effect group;
 * callers fetch a group by its type and play Addressables clips through it. Each group remembers
 * every AudioSource it has used, along with that sound's own volume, so a base-volume change can
 * rescale all of them. The base volume is stored in PlayerPrefs under the settings name plus the
 * group's class name. Playback runs as a coroutine on the game context's runner: load the clip,
 * wait out any delay, let the subclass pick a source, play, and optionally wait for the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;

namespace Velrezo
{
    public interface IAudioManager
    {
        IEnumerator InitializeAsync(string name);
        T GetGroup<T>() where T : AudioGroup;
    }

    /// <summary>
    /// Makes the sound groups under a root named after the settings; each group's volume is kept
    /// in PlayerPrefs under that name.
    /// </summary>
    internal sealed class AudioManager : GameModule, IAudioManager
    {
        readonly List<AudioGroup> _groups = new List<AudioGroup>();
        GameObject _root;

        public IEnumerator InitializeAsync(string name)
        {
            _root = new GameObject(name);
            // DontDestroyOnLoad keeps the groups alive across scene loads until OnDispose destroys
            // the root.
            Object.DontDestroyOnLoad(_root);
            _groups.Add(new BGMGroup(_root.transform, name));
            _groups.Add(new SEGroup(_root.transform, name));
            yield break;
        }

        /// <summary>
        /// Returns null when no group of that type was made.
        /// </summary>
        public T GetGroup<T>() where T : AudioGroup => _groups.OfType<T>().FirstOrDefault();

        public override void OnDispose()
        {
            if (_root != null)
                Object.Destroy(_root);
        }
    }

    public abstract class AudioGroup : Entity
    {
        readonly GameObject _gameObject;
        readonly string _key;
        /// <summary>
        /// Maps each source to the volume of the last sound played on it; sources are only ever
        /// added, never removed.
        /// </summary>
        readonly Dictionary<AudioSource, float> _sources = new Dictionary<AudioSource, float>();

        protected AudioGroup(Transform parent, string settings)
        {
            _gameObject = new GameObject(GetType().Name);
            _gameObject.transform.SetParent(parent);
            // For settings "Audio" this gives keys such as "Audio.BGMGroup"; a key never saved
            // reads as full volume 1.
            _key = $"{settings}.{GetType().Name}";
            Volume = PlayerPrefs.GetFloat(_key, 1f);
        }

        /// <summary>
        /// The base volume: each sound plays at its own volume times this.
        /// </summary>
        public float Volume { get; private set; }

        protected abstract bool Loop { get; }

        /// <summary>
        /// The source the next sound plays on.
        /// </summary>
        protected abstract AudioSource Source(ICollection<AudioSource> sources);

        protected AudioSource AddSource() => _gameObject.AddComponent<AudioSource>();

        public void Play(string path) => Play(path, 1f, 0f, 1f, Loop, null);

        public void Play(string path, float volume, float delay, float pitch, bool loop, Action onComplete) =>
            StartCoroutine(PlayAsync(path, volume, delay, pitch, loop, onComplete));

        IEnumerator PlayAsync(string path, float volume, float delay, float pitch, bool loop, Action onComplete)
        {
            var handle = Addressables.LoadAssetAsync<AudioClip>(path);
            yield return handle;
            if (delay > 0f)
                yield return new WaitForSeconds(delay);
            // The source is chosen only after the load and the delay, so which source is free is
            // decided at the moment of playing.
            var source = Source(_sources.Keys);
            _sources[source] = volume;
            source.clip = handle.Result;
            // Example: a sound volume of 0.5 with a base volume of 0.8 plays at 0.4.
            source.volume = volume * Volume;
            source.pitch = pitch;
            source.loop = loop;
            source.Play();
            // Without a callback the coroutine ends here. Otherwise it polls every frame until the
            // source stops playing, which also happens when it is paused; a looping sound never
            // ends on its own.
            if (onComplete == null) yield break;
            yield return new WaitUntil(() => !source.isPlaying);
            onComplete();
        }

        public void Pause()
        {
            foreach (var source in _sources.Keys)
                source.Pause();
        }

        public void ChangeBaseVolume(float volume)
        {
            Volume = volume;
            PlayerPrefs.SetFloat(_key, volume);
            // Rescales each source from its stored sound volume, so the ratio between sounds is
            // kept.
            foreach (var source in _sources)
                source.Key.volume = source.Value * volume;
        }
    }

    /// <summary>
    /// One looping track: a new one replaces the last.
    /// </summary>
    public class BGMGroup : AudioGroup
    {
        public BGMGroup(Transform parent, string settings) : base(parent, settings) { }

        protected override bool Loop => true;

        /// <summary>
        /// Always reuses the first source, so a new track takes the old clip's place.
        /// </summary>
        protected override AudioSource Source(ICollection<AudioSource> sources) =>
            sources.FirstOrDefault() ?? AddSource();
    }

    /// <summary>
    /// One-shot sounds, each on a free source.
    /// </summary>
    public class SEGroup : AudioGroup
    {
        public SEGroup(Transform parent, string settings) : base(parent, settings) { }

        protected override bool Loop => false;

        /// <summary>
        /// Reuses the first idle source and adds another only when all are busy, so the pool grows
        /// to the largest number of sounds playing at once.
        /// </summary>
        protected override AudioSource Source(ICollection<AudioSource> sources) =>
            sources.FirstOrDefault(s => !s.isPlaying) ?? AddSource();
    }
}
