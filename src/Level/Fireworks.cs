/*
 * Shows a firework effect with a sound once the level's win conditions are met, but waits until
 * the dialogs UI reports that every dialog has been shown. Awake moves the first child under the
 * level object, hides it and subscribes to level events. The win event starts a coroutine that
 * polls every 0.1 s and then plays the sound and activates the effect. OnDestroy stops the sound
 * and the coroutine, then unsubscribes.
 */
using System.Collections;
using Belmera.Common.Audio;
using Belmera.Common.Events;
using Belmera.Game.Level;
using Belmera.Game.LevelObject.Components.AudioComponent;
using Belmera.Utils.Singleton;
using UnityEngine;


using Level.Dialogs;
using Level.Tutorial;
namespace Level
{
    public class Fireworks: MonoBehaviour
    {
        [SerializeField] private AudioData _fireworksSound;
        
        private AudioSource _fireworksAudioSource;
        [SerializeField]
        private DialogsUI _dialogs;
        private Coroutine _coroutine;
        private Transform _firework;

        private void Awake()
        {
            // This object needs at least one child. SetParent with false keeps the child's local
            // position, rotation and scale relative to its new parent.
            _firework = transform.GetChild(0);
            _firework.SetParent(SceneSingleton<Belmera.Game.Level.Level>.Instance.transform, false);
            _firework.gameObject.SetActive(false);
            SceneSingleton<EventManager>.Instance.AddEventListener<LevelEvent>(OnLevelEvent);
        }

        private void OnDestroy()
        {
            if (_fireworksAudioSource != null)
            {
                SceneSingleton<AudioManager>.Instance.StopSound(_fireworksAudioSource);
            }

            if (_coroutine != null)
            {
                StopCoroutine(_coroutine);
            }
            
            // The null-conditional operator skips unsubscribing if the EventManager instance is
            // already gone.
            SceneSingleton<EventManager>.Instance?.RemoveEventListener<LevelEvent>(OnLevelEvent);
        }

        private void OnLevelEvent(LevelEvent levelEvent)
        {
            if (levelEvent.EventSubtype == LevelEventType.WinConditionsFulfilled)
            {
                _coroutine = StartCoroutine(WaitForShow());
            }
        }

        private IEnumerator WaitForShow()
        {
            // A single WaitForSeconds instance is reused for every poll.
            var wait = new WaitForSeconds(0.1f);
            yield return wait;
            
            while (!_dialogs.IsAllDialogsShown())
            {
                yield return wait;
            }

            // The returned source is kept so OnDestroy can stop the sound.
            _fireworksAudioSource = SceneSingleton<AudioManager>.Instance.PlaySound(null, _fireworksSound);
            
            _firework.gameObject.SetActive(true);
        }
    }
}
