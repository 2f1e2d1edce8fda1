// Stand-in for the Belmera framework's common services (Belmera.Common): events, localization,
// player profiles on disk, audio volumes, scene switching, cheats and triggers. Small working
// replacement: only the members the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Belmera.Common.Events;
using Belmera.Game.LevelObject.Components.AudioComponent;
using Belmera.Utils.Singleton;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Belmera.Common
{
    public static class Cheats
    {
        public static bool Enabled;
    }
}

namespace Belmera.Common.Events
{
    public class BaseEvent<TSubtype, TTarget>
    {
        protected BaseEvent()
        {
        }

        protected BaseEvent(TSubtype subtype, TTarget target)
        {
            EventSubtype = subtype;
            Target = target;
        }

        public TSubtype EventSubtype { get; protected set; }
        public TTarget Target { get; protected set; }
    }

    /// <summary>Listeners by event type; a listener removed during a dispatch is not called.</summary>
    public class EventManager : ApplicationSingleton<EventManager>
    {
        private readonly Dictionary<Type, List<Delegate>> _listeners = new Dictionary<Type, List<Delegate>>();

        public void AddEventListener<T>(Action<T> listener)
        {
            if (!_listeners.TryGetValue(typeof(T), out var list)) _listeners[typeof(T)] = list = new List<Delegate>();
            list.Add(listener);
        }

        public void RemoveEventListener<T>(Action<T> listener)
        {
            if (_listeners.TryGetValue(typeof(T), out var list)) list.Remove(listener);
        }

        public void DispatchEvent<T>(T gameEvent)
        {
            if (!_listeners.TryGetValue(typeof(T), out var list)) return;
            foreach (var listener in list.ToArray())
                if (list.Contains(listener)) ((Action<T>)listener)(gameEvent);
        }
    }
}

namespace Belmera.Common.Localization
{
    [AttributeUsage(AttributeTargets.Field)]
    public class LocalizationKeyAttribute : Attribute
    {
    }

    public enum LocalizationEventType { EventLoaded }

    public class LocalizationEvent : BaseEvent<LocalizationEventType, LocalizationManager>
    {
        public LocalizationEvent(LocalizationEventType subtype) : base(subtype, null)
        {
        }
    }

    /// <summary>Texts by key from StreamingAssets/Localization.csv ("key;text" lines, '#'
    /// comments).</summary>
    public class LocalizationManager : ApplicationSingleton<LocalizationManager>
    {
        private Dictionary<string, string> _strings;

        public string GetString(string key) => Find(_strings ??= Load(), key);

        public static string GetStringInEditor(string key) => Find(Load(), key);

        private static string Find(Dictionary<string, string> strings, string key) =>
            key != null && strings.TryGetValue(key, out var text) ? text : "";

        private static Dictionary<string, string> Load()
        {
            var strings = new Dictionary<string, string>();
            var file = Path.Combine(Application.streamingAssetsPath, "Localization.csv");
            if (!File.Exists(file)) return strings;
            foreach (var line in File.ReadAllLines(file))
            {
                var separator = line.IndexOf(';');
                if (line.StartsWith("#") || separator <= 0) continue;
                strings[line.Substring(0, separator)] = line.Substring(separator + 1);
            }
            return strings;
        }
    }
}

namespace Belmera.Common.Profiles
{
    public class LevelResult
    {
        public bool Complete { get; set; }
        public int StarsCount { get; set; }
    }

    /// <summary>A player's saved state: persistent resources and level results.</summary>
    public class PlayerProfile
    {
        public string PlayerName { get; set; } = "";
        public Dictionary<string, float> PersistentResources { get; set; } = new Dictionary<string, float>();
        public Dictionary<string, LevelResult> LevelResults { get; set; } = new Dictionary<string, LevelResult>();

        public float GetPersistentResourceCount(string name) => PersistentResources.TryGetValue(name, out var count) ? count : 0;

        /// <summary>Sets the count and writes the profile.</summary>
        public void SavePersistentResourceCount(string name, float count)
        {
            PersistentResources[name] = count;
            ProfileManager.Save(this);
        }

        public LevelResult GetLevelResult(string scene) => LevelResults.TryGetValue(scene, out var result) ? result : new LevelResult();

        public void SetLevelResult(string scene, LevelResult result) => LevelResults[scene] = result;
    }

    /// <summary>Profiles are JSON files in ProfilesPath; the last active name is remembered. A file
    /// that does not parse is reported through CurrentProfileCorrupted and a fresh profile is used.</summary>
    public class ProfileManager : ApplicationSingleton<ProfileManager>
    {
        public static bool CurrentProfileCorrupted;
        public static string CorruptedProfileName;

        private PlayerProfile _active;

        public static string ProfilesPath
        {
            get
            {
                var path = Path.Combine(Application.persistentDataPath, "Profiles");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        private static string ActiveNameFile => Path.Combine(ProfilesPath, "active.txt");

        private static string FileOf(string name) => Path.Combine(ProfilesPath, "profile_" + name + ".json");

        public T GetActiveProfile<T>() where T : PlayerProfile, new()
        {
            if (!(_active is T)) _active = Load<T>(File.Exists(ActiveNameFile) ? File.ReadAllText(ActiveNameFile) : "");
            return (T)_active;
        }

        /// <summary>The active name again saves the active profile; another name loads or creates
        /// that profile and makes it active.</summary>
        public void SetActiveProfile<T>(string name) where T : PlayerProfile, new()
        {
            if (!(_active is T) || _active.PlayerName != name)
            {
                _active = Load<T>(name);
                File.WriteAllText(ActiveNameFile, name);
            }
            Save(_active);
        }

        private static T Load<T>(string name) where T : PlayerProfile, new()
        {
            var file = FileOf(name);
            if (File.Exists(file))
            {
                try
                {
                    var profile = JsonSerializer.Deserialize<T>(File.ReadAllText(file));
                    if (profile != null)
                    {
                        profile.PlayerName = name;
                        return profile;
                    }
                }
                catch (JsonException)
                {
                }
                CurrentProfileCorrupted = true;
                CorruptedProfileName = name;
            }
            return new T { PlayerName = name };
        }

        internal static void Save(PlayerProfile profile) =>
            File.WriteAllText(FileOf(profile.PlayerName), JsonSerializer.Serialize(profile, profile.GetType()));
    }
}

namespace Belmera.Common.Audio
{
    [Serializable]
    public class AudioData
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
    }

    /// <summary>Keeps the sound and music volumes; a sound plays on an AudioSource at the sound
    /// volume.</summary>
    public class AudioManager : ApplicationSingleton<AudioManager>
    {
        public float SoundVolume { get; private set; } = 1;
        public float MusicVolume { get; private set; } = 1;

        public void SetSoundVolume(float volume) => SoundVolume = volume;

        public void SetMusicVolume(float volume) => MusicVolume = volume;

        public AudioSource PlaySound(AudioComponent source, AudioData data)
        {
            var audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.clip = data.clip;
            audioSource.loop = data.loop;
            audioSource.volume = data.volume * SoundVolume;
            audioSource.Play();
            return audioSource;
        }

        public void StopSound(AudioSource audioSource)
        {
            audioSource.Stop();
            Destroy(audioSource);
        }
    }
}

namespace Belmera.Common.SceneManagement
{
    public enum SceneSwitcherEventType { SceneSwitchStarted, SceneSwitchProgressChanged, SceneSwitchFinished }

    public class SceneSwitcherEvent : BaseEvent<SceneSwitcherEventType, SceneSwitcher>
    {
        public float Progress { get; }

        public SceneSwitcherEvent(SceneSwitcherEventType subtype, SceneSwitcher target, float progress = 0) : base(subtype, target)
        {
            Progress = progress;
        }
    }

    /// <summary>Loads a scene and reports its start, progress each frame, and end.</summary>
    public class SceneSwitcher : ApplicationSingleton<SceneSwitcher>
    {
        public void SwitchScene(string sceneName)
        {
            EventManager.Instance.DispatchEvent(new SceneSwitcherEvent(SceneSwitcherEventType.SceneSwitchStarted, this));
            StartCoroutine(Load(sceneName));
        }

        private IEnumerator Load(string sceneName)
        {
            var operation = SceneManager.LoadSceneAsync(sceneName);
            while (!operation.isDone)
            {
                EventManager.Instance.DispatchEvent(new SceneSwitcherEvent(SceneSwitcherEventType.SceneSwitchProgressChanged, this, operation.progress));
                yield return null;
            }
            EventManager.Instance.DispatchEvent(new SceneSwitcherEvent(SceneSwitcherEventType.SceneSwitchFinished, this));
        }
    }
}

namespace Belmera.Common.Triggers
{
    public interface ITriggerHandler
    {
        void Start();
    }

    public enum TriggerHandlerEventType { Triggered, TriggerActivated }

    public class TriggerHandlerEvent : BaseEvent<TriggerHandlerEventType, ITriggerHandler>
    {
        public TriggerHandlerEvent(TriggerHandlerEventType subtype, ITriggerHandler target) : base(subtype, target)
        {
        }
    }

    public abstract class BaseTrigger : ScriptableObject
    {
        public abstract ITriggerHandler GetHandler();
    }

    public abstract class Trigger<TEvent, TSubtype, TTarget> : BaseTrigger where TEvent : BaseEvent<TSubtype, TTarget>
    {
        public abstract bool EventFitsConditions(TEvent triggerEvent, TriggerHandler<TEvent, TSubtype, TTarget> triggerHandler);

        public override ITriggerHandler GetHandler() => new TriggerHandler<TEvent, TSubtype, TTarget>(this);
    }

    /// <summary>Listens for the trigger's event; the first one that fits fires it once: Triggered,
    /// then TriggerActivated.</summary>
    public class TriggerHandler<TEvent, TSubtype, TTarget> : ITriggerHandler where TEvent : BaseEvent<TSubtype, TTarget>
    {
        private readonly Trigger<TEvent, TSubtype, TTarget> _trigger;

        public TriggerHandler(Trigger<TEvent, TSubtype, TTarget> trigger) => _trigger = trigger;

        public void Start() => EventManager.Instance.AddEventListener<TEvent>(OnEvent);

        private void OnEvent(TEvent triggerEvent)
        {
            if (!_trigger.EventFitsConditions(triggerEvent, this)) return;
            EventManager.Instance.RemoveEventListener<TEvent>(OnEvent);
            EventManager.Instance.DispatchEvent(new TriggerHandlerEvent(TriggerHandlerEventType.Triggered, this));
            EventManager.Instance.DispatchEvent(new TriggerHandlerEvent(TriggerHandlerEventType.TriggerActivated, this));
        }
    }
}

namespace Attributes
{
    // Only imported by the game; a type keeps the namespace in the assembly.
    internal static class NamespaceMarker
    {
    }
}
