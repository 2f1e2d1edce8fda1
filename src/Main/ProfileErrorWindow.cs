/*
 * Polls each frame for a profile flagged as corrupted. When one is found, it puts the corrupted
 * profile's name into the localized message in place of %PLAYER_NAME%, switches the active
 * profile, clears the flag and shows the window.
 */
using Attributes;
using Belmera.Common.Localization;
using Belmera.Common.Profiles;
using Belmera.Utils.Singleton;
using TMPro;
using UnityEngine;

namespace Main
{
    public class ProfileErrorWindow: Window
    {
        [SerializeField]
        private TextMeshProUGUI _text;
        
        [SerializeField]
        [LocalizationKey]
        private string _textKey;

        private void Update()
        {
            if (!ProfileManager.CurrentProfileCorrupted)
            {
                return;
            }
            var text = Belmera.Utils.Singleton.SceneSingleton<Belmera.Common.Localization.LocalizationManager>.Instance.GetString(_textKey);
            text = text.Replace("%PLAYER_NAME%", ProfileManager.CorruptedProfileName);
            _text.text = text;
            Belmera.Utils.Singleton.SceneSingleton<Belmera.Common.Profiles.ProfileManager>.Instance.SetActiveProfile<Profile.CountryHeroesPlayerProfile>("");
            // Clearing the static flag stops the window from being refilled and shown again on the
            // next frame.
            ProfileManager.CurrentProfileCorrupted = false;
            Show();
        }
    }
}
