/*
 * Sets up a level by fitting the orthographic camera size to the screen aspect, enabling cheats in
 * the editor, resetting the concurrent glow count and starting the level-end trigger from the
 * level config. It listens for trigger events and shows the win menu when that end trigger
 * activates. The listener is removed on destroy.
 */
using Main;
using Belmera.Common.Events;
using Belmera.Common.Triggers;
using Belmera.Game.Level;
using Belmera.Game.LevelObject;
using Belmera.Utils.Singleton;
using UnityEngine;

namespace Level
{
    public class CountryHeroesLevel : Belmera.Game.Level.Level
    {
        public bool CanStart { get; set; }
        
        private ITriggerHandler _endTrigger;
        
        protected override void Init()
        {
            base.Init();
            float currentAspect = (float) Screen.width / Screen.height;
            // Screens wider than 3:2 get 5.4 and narrower ones get 6.4. For example, 1920×1080
            // gives about 1.78 and so 5.4. An aspect of exactly 1.5 keeps the size set in the
            // scene.
            if (currentAspect > 1.5f)
            {
                Camera.main.orthographicSize = 5.4f;
            }
            else if (currentAspect < 1.5f)
            {
                Camera.main.orthographicSize = 6.4f;
            }
            if (Application.isEditor)
            {
                Belmera.Common.Cheats.Enabled = true;
            }
            AdvancedHighlight.ConcurrentGlows = 0;
            Belmera.Utils.Singleton.SceneSingleton<Belmera.Common.Events.EventManager>.Instance.AddEventListener<TriggerHandlerEvent>(OnTriggerHandlerEvent);

            // LevelConfig must be a CountryHeroesLevelConfig, because the cast throws otherwise.
            _endTrigger = ((CountryHeroesLevelConfig)LevelConfig).LevelEndTrigger.GetHandler();
            _endTrigger.Start();
        }

        private void OnTriggerHandlerEvent(TriggerHandlerEvent triggerHandlerEvent)
        {
            if (triggerHandlerEvent.EventSubtype != TriggerHandlerEventType.TriggerActivated)
            {
                return;
            }
            // This is a reference comparison, so only activation of the handler created in Init
            // counts.
            if (triggerHandlerEvent.Target != _endTrigger)
            {
                return;
            }
            FindObjectOfType<WinMenu>().Show();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The null-conditional lets teardown proceed when no event manager instance exists.
            Belmera.Utils.Singleton.SceneSingleton<Belmera.Common.Events.EventManager>.Instance?.RemoveEventListener<TriggerHandlerEvent>(OnTriggerHandlerEvent);
        }
    }
}
