/*
 * Asks the user to confirm saving the current wallpaper into a folder. Show puts the path into the
 * localized text in place of %PATH% and keeps it. Ok passes that stored path to
 * Wallpapers.SaveWallpaper and closes. Show(path) must come before Ok, or Ok passes a null path.
 */
using Belmera.Utils.Singleton;
using TMPro;
using UnityEngine;

namespace Main
{
    public class WallpaperConfirmation : Window
    {
        [SerializeField]
        private Wallpapers _wallpapers;
        
        [SerializeField]
        private TextMeshProUGUI _text;
        
        [SerializeField]
        [Belmera.Common.Localization.LocalizationKey]
        private string _localeKey;

        private string _documentPath;

        public void Show(string path)
        {
            Show();
            _documentPath = path;
            var text = Belmera.Utils.Singleton.SceneSingleton<Belmera.Common.Localization.LocalizationManager>.Instance.GetString(_localeKey);
            text = text.Replace("%PATH%", path);
            _text.text = text;
        }

        public void Ok()
        {
            _wallpapers.SaveWallpaper(_documentPath);
            Close();
        }
    }
}
