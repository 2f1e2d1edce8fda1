/*
 * Shows a walkthrough window that lists levels as toggles. A level's toggle is usable when the
 * level has no prerequisite or the active profile has completed that prerequisite. UpdateToggles
 * turns every toggle off and then turns one chosen level on. ShowSelectedLevel then displays the
 * screenshot, localized description and hero icons of the first toggle that is on. Show also
 * pauses the level, while ShowFromLevel preselects the level whose config matches the running one.
 */
using Attributes;
using Belmera.Common.Localization;
using Belmera.Utils.Singleton;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Level;
using Profile;

namespace Main
{
    public class Walkthrough : Window
    {
        [SerializeField]
        private Image _levelImage;

        [SerializeField]
        private TextMeshProUGUI _levelDescription;

        [SerializeField]
        private WalkthroughLevel[] _walkthroughLevels;
        
        [SerializeField]
        private Image[] heroesIcons;
    
        [SerializeField]
        private Sprite[] heroesHeads;

        public override void Show()
        {
            base.Show();
            UpdateToggles();
            ShowSelectedLevel();
            Belmera.Utils.Singleton.SceneSingleton<Belmera.Game.Level.Level>.Instance.Paused = true;
        }

        public void ShowFromLevel()
        {
            base.Show();
            UpdateToggles((CountryHeroesLevelConfig) SceneSingleton<Belmera.Game.Level.Level>.Instance.LevelConfig);
            ShowSelectedLevel();
        }

        private void UpdateToggles(CountryHeroesLevelConfig levelConfig = null)
        {
            WalkthroughLevel selectedLevel = null;
            foreach (var level in _walkthroughLevels)
            {
                if (string.IsNullOrEmpty(level.ActivateAfterLevel) || 
                    Belmera.Utils.Singleton.SceneSingleton<Belmera.Common.Profiles.ProfileManager>.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().GetLevelResult(level.ActivateAfterLevel).Complete)
                {
                    level.Toggle.interactable = true;
                    // With no config, the last unlocked level in the array is selected. With a
                    // config, the last unlocked level matching it is selected, or none if that
                    // level is locked.
                    if (levelConfig == null || levelConfig == level.LevelConfig)
                    {
                        selectedLevel = level;
                    }
                }
                else
                {
                    level.Toggle.interactable = false;
                }

                // Every toggle is cleared first, so at most one is on after the loop.
                level.Toggle.isOn = false;
            }
            if (selectedLevel != null)
            {
                selectedLevel.Toggle.isOn = true;
            }
        }

        public void ShowSelectedLevel()
        {
            // These fields are reset so that, when no toggle is on, the panel shows no image and
            // empty text.
            _levelImage.sprite = null;
            _levelImage.color = Color.clear;
            _levelDescription.text = "";
            foreach (var level in _walkthroughLevels)
            {
                if (level.Toggle.isOn)
                {
                    _levelImage.sprite = level.Screenshot;
                    _levelImage.color = Color.white;
                    _levelDescription.text = Belmera.Utils.Singleton.SceneSingleton<Belmera.Common.Localization.LocalizationManager>.Instance.GetString(level.Description);
                    // Localized strings may contain a literal backslash followed by n, which is
                    // turned into a real line break.
                    _levelDescription.text = _levelDescription.text.Replace("\\n", "\n");
                    foreach (var icon in heroesIcons)
                    {
                        icon.gameObject.SetActive(false);
                    }

                    int i = 0;
                    foreach (var hero in level.Heroes)
                    {
                        // Each hero's enum value indexes heroesHeads, and heroes fill the icons in
                        // order. A level therefore cannot list more heroes than there are icons.
                        heroesIcons[i].sprite = heroesHeads[(int)hero];
                        heroesIcons[i].gameObject.SetActive(true);
                        i++;
                    }
                    return;
                }
            }
        }
    }
}
