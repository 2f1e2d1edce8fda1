/*
 * Holds one walkthrough entry: its level config, the level it unlocks after, its heroes and its
 * toggle. Awake labels the entry with the localized level prefix and the level number. The
 * description key and the screenshot file name both come from the level number, which is offset by
 * 45 for bonus levels.
 */
using System.Collections.Generic;
using System.IO;
using Belmera.Common.Localization;
using Belmera.Utils.Singleton;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Level;

namespace Main
{
    public class WalkthroughLevel : MonoBehaviour
    {
        [SerializeField]
        private CountryHeroesLevelConfig _levelConfig;
        
        [SerializeField]
        private string _activateAfterLevel;
        
        public List<Heroes> Heroes;

        private Toggle _toggle;

        private Sprite _screenshot;

        public CountryHeroesLevelConfig LevelConfig => _levelConfig;

        /// <summary>
        /// Reads the file and builds the texture on the first access; later displays reuse it.
        /// </summary>
        public Sprite Screenshot => _screenshot != null ? _screenshot : _screenshot = GetSprite();

        public string Description
        {
            get
            {
                var levelNum = int.Parse(_levelConfig.LevelNum);
                // LevelNum is parsed as an integer, so a non-numeric value throws. For example,
                // regular level 7 gives "Walkthrough_7" and bonus level 3 gives "Walkthrough_48".
                return _levelConfig.IsBonus ? "Walkthrough_" + (levelNum + 45) : "Walkthrough_" + levelNum;
            }
        }

        private void Awake()
        {
            var text = GetComponentInChildren<TextMeshProUGUI>();
            text.text = Belmera.Utils.Singleton.SceneSingleton<Belmera.Common.Localization.LocalizationManager>.Instance.GetString(_levelConfig.LevelPrefixKey) + " " + _levelConfig.LevelNum;
        }

        public Toggle Toggle
        {
            get
            {
                // The toggle is looked up on first access and cached, so callers can reach it at
                // any time.
                if (_toggle == null)
                {
                    _toggle = GetComponent<Toggle>();
                }
                return _toggle;
            }
        }

        public string ActivateAfterLevel => _activateAfterLevel;

        private Sprite GetSprite()
        {
            // Reads StreamingAssets/Guides/<description key>.png synchronously, and a missing file
            // throws. LoadImage resizes the 2×2 texture to the image's size.
            var fileData = File.ReadAllBytes(Application.streamingAssetsPath + "/Guides/" + Description + ".png");
            var texture2D = new Texture2D(2, 2);
            texture2D.LoadImage(fileData);
            // The sprite's pivot is at its centre, with 100 pixels per unit.
            return Sprite.Create(texture2D, new Rect(0.0f, 0.0f, texture2D.width, texture2D.height), new Vector2(0.5f, 0.5f), 100);
        }
    }
}
