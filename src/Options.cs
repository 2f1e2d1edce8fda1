/*
 * An options window that edits the active profile's sound, music, fullscreen, tutorial and cursor
 * settings. Show takes a snapshot of the current values and pushes them into the controls. Each
 * change handler writes to the profile at once, re-selects the same profile by the player's name
 * and applies the effect. Discard writes the snapshot back, re-applies audio and cursor, and
 * closes the window. Show must run before Discard, otherwise the snapshot fields still hold false
 * and 0, and those are what gets written back.
 */
using UnityEngine.UI;
using Belmera.Common.Profiles;
using Belmera.Utils.Singleton;
using GameCursor;
using Profile;
using Belmera.Common.Audio;
using UnityEngine;
using UnityEngine.Serialization;

public class Options : Window
{
    [SerializeField] Slider _soundSlider;
    [SerializeField] Slider _musicSlider;
    [SerializeField] Toggle _fullscreenToggle;
    [SerializeField] Toggle _tutorialToggle;
    [SerializeField] Toggle _cursorToggle;

    private bool _initialFullscreen;
    private bool _initialTutorial;
    private bool _initialCursor;
    private float _initialSound;
    private float _initialMusic;
    
    public override void Show() {
        base.Show();
        var profile = SceneSingleton<ProfileManager>.Instance.GetActiveProfile<CountryHeroesPlayerProfile>();
        _initialMusic = profile.MusicVolume;
        _initialSound = profile.SoundVolume;
        _initialFullscreen = profile.Fullscreen;
        _initialCursor = profile.SystemCursor;
        // The tutorial flag is stored as a float resource. Any value above float.Epsilon counts as
        // on, and the handlers write 1 or 0.
        _initialTutorial = profile.GetPersistentResourceCount("tutorial") > float.Epsilon;
        
        // Setting slider and toggle values can fire their change events. If those events are wired
        // to the handlers below, the handlers save the same values back.
        _soundSlider.value = _initialSound;
        _musicSlider.value = _initialMusic;
        _fullscreenToggle.isOn = _initialFullscreen;
        _tutorialToggle.isOn = _initialTutorial;
        // The cursor toggle is inverted: on means SystemCursor is false. OnCursorChange and
        // Discard keep the same mapping.
        _cursorToggle.isOn = !_initialCursor;
    }

    public void OnSoundChange(float value)
    {
        SceneSingleton<ProfileManager>.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().SoundVolume = value;
        // Re-selects the active profile by its own name after every edit; the other handlers and
        // Discard do the same.
        SceneSingleton<ProfileManager>.Instance.SetActiveProfile<CountryHeroesPlayerProfile>(SceneSingleton<ProfileManager>.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().PlayerName);
        SceneSingleton<AudioManager>.Instance.SetSoundVolume(value);
    }
    public void OnMusicChange(float value)
    {
        SceneSingleton<ProfileManager>.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().MusicVolume = value;
        SceneSingleton<ProfileManager>.Instance.SetActiveProfile<CountryHeroesPlayerProfile>(SceneSingleton<ProfileManager>.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().PlayerName);
        SceneSingleton<AudioManager>.Instance.SetMusicVolume(value);
    }

    public void OnFullscreenChange()
    {
        // Compared before writing, so the screen size is rechecked only when the value actually
        // flips. A toggle that already matches the profile, as after Show, returns early.
        var isChanged = SceneSingleton<ProfileManager>.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().Fullscreen != _fullscreenToggle.isOn;
        SceneSingleton<ProfileManager>.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().Fullscreen = _fullscreenToggle.isOn;
        SceneSingleton<ProfileManager>.Instance.SetActiveProfile<CountryHeroesPlayerProfile>(SceneSingleton<ProfileManager>.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().PlayerName);
        if (!isChanged)
        {
            return;
        }
        SceneSingleton<ScreensizeManager>.Instance.CheckScreenSize();
    }
    
    public void OnTutorialChange()
    {
        SceneSingleton<ProfileManager>.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().SavePersistentResourceCount("tutorial", _tutorialToggle.isOn ? 1f : 0f);
        SceneSingleton<ProfileManager>.Instance.SetActiveProfile<CountryHeroesPlayerProfile>(SceneSingleton<ProfileManager>.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().PlayerName);
    }
    
    public void OnCursorChange()
    {
        SceneSingleton<ProfileManager>.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().SystemCursor = !_cursorToggle.isOn;
        SceneSingleton<ProfileManager>.Instance.SetActiveProfile<CountryHeroesPlayerProfile>(SceneSingleton<ProfileManager>.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().PlayerName);
        SceneSingleton<CursorManager>.Instance.UpdateSystemCursor();
    }

    public void Discard()
    {
        var profile = SceneSingleton<ProfileManager>.Instance.GetActiveProfile<CountryHeroesPlayerProfile>();
        profile.SoundVolume = _initialSound;
        profile.MusicVolume = _initialMusic;
        profile.SystemCursor = _initialCursor;
        profile.SavePersistentResourceCount("tutorial", _initialTutorial ? 1f : 0f);
        SceneSingleton<AudioManager>.Instance.SetSoundVolume(_initialSound);
        SceneSingleton<AudioManager>.Instance.SetMusicVolume(_initialMusic);
        SceneSingleton<CursorManager>.Instance.UpdateSystemCursor();
        // Compared before the profile is overwritten, so CheckScreenSize runs only when the
        // snapshot differs from the current setting.
        if (_initialFullscreen != SceneSingleton<ProfileManager>.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().Fullscreen)
        {
            profile.Fullscreen = _initialFullscreen;
            SceneSingleton<ScreensizeManager>.Instance.CheckScreenSize();
        }
        // All edits are written first; the profile is then re-selected once and the window closes.
        SceneSingleton<ProfileManager>.Instance.SetActiveProfile<CountryHeroesPlayerProfile>(SceneSingleton<ProfileManager>.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().PlayerName);
        Close();
    }

}
