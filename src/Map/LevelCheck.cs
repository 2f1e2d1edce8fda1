using Belmera.Common.Events;
using Belmera.Common.Profiles;
using Profile;
using UnityEngine;
using UnityEngine.UI;

namespace Map
{
    /// <summary>
    /// Raised when a level is won; its target is the level's scene.
    /// </summary>
    public class LevelUnlockEvent : BaseEvent<string, string>
    {
        public LevelUnlockEvent(string scene)
        {
            Target = scene;
        }
    }

    /// <summary>
    /// A button that is interactable once its prerequisite level is complete (always when none is
    /// set); refreshed when enabled and on each unlock.
    /// </summary>
    public class LevelCheck : MonoBehaviour
    {
        [SerializeField]
        private string _activeAfterLevel;

        public string ActiveAfterLevel => _activeAfterLevel;

        public Button Button => GetComponent<Button>();

        private void OnEnable()
        {
            EventManager.Instance.AddEventListener<LevelUnlockEvent>(OnLevelUnlock);
            OnLevelUnlock();
        }

        private void OnDisable()
        {
            EventManager.Instance?.RemoveEventListener<LevelUnlockEvent>(OnLevelUnlock);
        }

        protected virtual void OnLevelUnlock(LevelUnlockEvent levelUnlockEvent = null)
        {
            Button.interactable = string.IsNullOrEmpty(_activeAfterLevel) ||
                ProfileManager.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().GetLevelResult(_activeAfterLevel).Complete;
        }
    }
}
