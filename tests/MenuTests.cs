/*
 * Exercises the menu windows against a simulated engine host. Helper methods build GameObjects,
 * set private fields by name and then activate them. Tests advance time with Run or single frames
 * and assert on panel visibility, screen state, audio volumes and the saved profile. MakeWindow
 * gives each window a hidden child panel, which Panel reads back, so visibility checks follow the
 * panel rather than the window object. EngineHost.Reset simulates a restart, and reading Profile
 * afterwards checks that changes were persisted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Belmera.Common.Audio;
using Belmera.Common.Profiles;
using GameCursor;
using Level;
using Main;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using GameLevel = Belmera.Game.Level.Level;

public class MenuTests : GameTest
{
    /// <summary>A window with its panel, filled with the fields; the panel starts hidden.</summary>
    private static T MakeWindow<T>(params object[] fields) where T : Window
    {
        var go = Build(typeof(T).Name, null, typeof(T));
        var panel = Build("Panel", go.transform);
        // The panel is appended as _window after the caller's name-value pairs, so callers never
        // pass it themselves; Set takes alternating field names and values.
        Set(go.GetComponent<T>(), fields.Concat(new object[] { "_window", panel }).ToArray());
        // Fields are injected before activation, so startup code on the component runs with them
        // already in place.
        go.SetActive(true);
        return go.GetComponent<T>();
    }

    /// <summary>
    /// Relies on the panel being the window's first child, as MakeWindow creates it.
    /// </summary>
    private static GameObject Panel(Window window) => window.transform.GetChild(0).gameObject;

    private static T Ui<T>(Transform parent = null) where T : Component
    {
        var go = Build(typeof(T).Name, parent, typeof(T));
        go.SetActive(true);
        return go.GetComponent<T>();
    }

    [Fact]
    public void AWindowOverAnotherStacksItAndEscapeClosesOnlyAfterTheOpeningAnimation()
    {
        var black = Make<BlackRect>();
        var first = MakeWindow<Window>();
        var second = MakeWindow<Window>();
        first.Show();
        Assert.False(black.gameObject.activeSelf);
        // Escape is released right after Show, while the opening animation is still running, so it
        // must be ignored; the 0.2 s run then finishes the animation with the panel still shown.
        EngineHost.ReleaseKey(KeyCode.Escape);
        Run(0.2f);
        Assert.True(Panel(first).activeSelf);

        // Opening a second window hides the first one's panel instead of closing it, which is what
        // lets Escape return to it below.
        second.Show();
        Run(0.2f);
        Assert.False(Panel(first).activeSelf);
        // The second window has now had 0.2 s to open, so this Escape is honoured: it closes that
        // window and shows the first again, which becomes CurrentWindow.
        EngineHost.ReleaseKey(KeyCode.Escape);
        Run(0.3f);
        Assert.False(Panel(second).activeSelf);
        Assert.True(Panel(first).activeSelf);
        Assert.Same(first, Window.CurrentWindow);
    }

    private Options MakeOptions()
    {
        // Options needs a screen size manager and a cursor manager; the one-second run lets the
        // screen manager settle before the rest is built.
        Make<ScreensizeManager>();
        Run(1);
        Make<CursorManager>("_cursorTexture", new Texture2D(8, 8));
        return MakeWindow<Options>("_soundSlider", Ui<Slider>(), "_musicSlider", Ui<Slider>(), "_fullscreenToggle", Ui<Toggle>(),
            "_tutorialToggle", Ui<Toggle>(), "_cursorToggle", Ui<Toggle>());
    }

    [Fact]
    public void OptionsApplyAndSaveEachChangeSoThatItOutlivesARestart()
    {
        var options = MakeOptions();
        options.Show();
        EngineHost.Frame();
        // A cursor texture after one frame shows the custom cursor is on by default; turning the
        // cursor toggle off later clears it.
        Assert.NotNull(EngineHost.CursorTexture);
        Assert.True(Get<Toggle>(options, "_fullscreenToggle").isOn && Get<Toggle>(options, "_tutorialToggle").isOn);

        options.OnSoundChange(0.25f);
        options.OnMusicChange(0.5f);
        // Each toggle is flipped before its handler is called, because these handlers take no
        // value and the toggle state is the only input.
        Get<Toggle>(options, "_tutorialToggle").isOn = false;
        options.OnTutorialChange();
        Get<Toggle>(options, "_cursorToggle").isOn = false;
        options.OnCursorChange();
        Get<Toggle>(options, "_fullscreenToggle").isOn = false;
        options.OnFullscreenChange();
        Run(0.5f);
        Assert.Equal((0.25f, 0.5f), (AudioManager.Instance.SoundVolume, AudioManager.Instance.MusicVolume));
        // Leaving fullscreen yields a 1365 by 768 window under the host's default monitor.
        Assert.Equal((1365, 768, false), (Screen.width, Screen.height, Screen.fullScreen));
        Assert.Null(EngineHost.CursorTexture);

        // After the simulated restart the profile must carry every change: both volumes, windowed
        // mode, the system cursor flag set by turning the custom cursor off, and a tutorial count
        // of zero.
        EngineHost.Reset();
        var profile = Profile;
        Assert.Equal((0.25f, 0.5f, false, true, 0f),
            (profile.SoundVolume, profile.MusicVolume, profile.Fullscreen, profile.SystemCursor, profile.GetPersistentResourceCount("tutorial")));
    }

    [Fact]
    public void DiscardRestoresTheValuesFromWhenTheWindowOpenedAndCloses()
    {
        var options = MakeOptions();
        options.Show();
        Run(0.2f);
        options.OnSoundChange(0.1f);
        Get<Toggle>(options, "_fullscreenToggle").isOn = false;
        options.OnFullscreenChange();
        // Discard must revert sound to 1 and fullscreen to true, as they were at Show, and close
        // the window; the profile read after Reset holds those reverted values.
        options.Discard();
        Run(0.5f);
        Assert.Equal(1f, AudioManager.Instance.SoundVolume);
        Assert.True(Screen.fullScreen);
        Assert.False(Panel(options).activeSelf);
        EngineHost.Reset();
        Assert.Equal((1f, true), (Profile.SoundVolume, Profile.Fullscreen));
    }

    [Fact]
    public void WallpapersLoadTheJpgFilesScrollWithWrapAndSaveACopyToDocuments()
    {
        var folder = Path.Combine(Application.streamingAssetsPath, "Wallpapers");
        // A copy with an upper-case .JPG extension checks that the extension match ignores case,
        // while the text file must be skipped.
        File.Copy(Path.Combine(Application.streamingAssetsPath, "Guides", "Walkthrough_1.png"), Path.Combine(folder, "second.JPG"));
        File.WriteAllText(Path.Combine(folder, "readme.txt"), "not an image");
        // HOME is pointed at the test root, and the product name carries a colon and an
        // exclamation mark, which the saved folder name drops.
        Environment.SetEnvironmentVariable("HOME", Root);
        Application.productName = "Heroes: Gold!";
        Localize("UI_wallpaper_saved;Saved to %PATH%");
        var wallpapers = Build("Wallpapers", null, typeof(Wallpapers));
        var text = Ui<TextMeshProUGUI>();
        var confirmation = MakeWindow<WallpaperConfirmation>("_wallpapers", wallpapers.GetComponent<Wallpapers>(),
            "_text", text, "_localeKey", "UI_wallpaper_saved");
        var image = Ui<Image>();
        Set(wallpapers.GetComponent<Wallpapers>(), "_window", Build("Panel", wallpapers.transform), "_image", image, "_confirmationWindow", confirmation);
        wallpapers.SetActive(true);
        Run(0.2f);

        var gallery = wallpapers.GetComponent<Wallpapers>();
        gallery.Show();
        var first = image.sprite.texture.width;
        // The widths tell the images apart: with two images, one step forward changes the picture,
        // a second step wraps back to the first, and stepping back from the first lands on the
        // last.
        gallery.Scroll(1);
        Assert.NotEqual(first, image.sprite.texture.width);
        gallery.Scroll(1);
        Assert.Equal(first, image.sprite.texture.width);
        gallery.Scroll(-1);
        Assert.NotEqual(first, image.sprite.texture.width);

        // Saving fills the confirmation with the localized text, with %PATH% replaced by the
        // Documents subfolder; Ok must then finish without exceptions, and the copy keeps its file
        // name.
        gallery.SaveWallpaper();
        var documents = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Heroes Gold");
        Assert.Equal("Saved to " + documents, text.text);
        confirmation.Ok();
        Assert.Equal(0, EngineHost.Exceptions);
        Assert.True(File.Exists(Path.Combine(documents, "second.JPG")));
    }

    /// <summary>
    /// The asset is named Level plus the number, which is the name the entries' _activateAfterLevel
    /// refers to; it has no win conditions.
    /// </summary>
    private static CountryHeroesLevelConfig Config(string number) =>
        Asset<CountryHeroesLevelConfig>("Level" + number, "_levelNum", number, "_levelPrefixKey", "UI_current_level",
            "_winConditions", new List<Belmera.Game.Level.LevelGoal>());

    private (Walkthrough, Image, TextMeshProUGUI, Image[]) MakeWalkthrough(params CountryHeroesLevelConfig[] configs)
    {
        // The escaped \n in the localization source must come out as a real line break.
        Localize("Walkthrough_1;First\\nlevel", "Walkthrough_2;Second level");
        // Duplicates the first screenshot so the second level also has an image.
        File.Copy(Path.Combine(Application.streamingAssetsPath, "Guides", "Walkthrough_1.png"), Path.Combine(Application.streamingAssetsPath, "Guides", "Walkthrough_2.png"));
        var entries = configs.Select((config, i) =>
        {
            var entry = Build("Entry", null, typeof(Toggle), typeof(WalkthroughLevel));
            Ui<TextMeshProUGUI>(entry.transform);
            var level = entry.GetComponent<WalkthroughLevel>();
            // Every entry lists two heroes, Hero2 and one cast from its index, so two of the three
            // hero icons are expected to show.
            level.Heroes = new List<Heroes> { Heroes.Hero2, (Heroes)i };
            // The first entry has no prerequisite; every later one unlocks only after Level1.
            Set(level, "_levelConfig", config, "_activateAfterLevel", i == 0 ? "" : "Level1");
            entry.SetActive(true);
            return level;
        }).ToArray();
        var icons = new[] { Ui<Image>(), Ui<Image>(), Ui<Image>() };
        var heads = Enumerable.Range(0, 5).Select(_ => Sprite.Create(new Texture2D(1, 1), new Rect(), Vector2.zero)).ToArray();
        var walkthrough = MakeWindow<Walkthrough>("_levelImage", Ui<Image>(), "_levelDescription", Ui<TextMeshProUGUI>(),
            "_walkthroughLevels", entries, "heroesIcons", icons, "heroesHeads", heads);
        return (walkthrough, Get<Image>(walkthrough, "_levelImage"), Get<TextMeshProUGUI>(walkthrough, "_levelDescription"), icons);
    }

    [Fact]
    public void WalkthroughSelectsTheLastUnlockedLevelWithItsScreenshotTextAndHeroes()
    {
        // With only Level1 unlocked it is the last unlocked entry, so its 80-pixel screenshot
        // shows at full white.
        var (walkthrough, image, text, icons) = MakeWalkthrough(Config("1"), Config("2"));
        walkthrough.Show();
        Assert.Equal((80, Color.white), (image.sprite.texture.width, image.color));
        Assert.Equal("First\nlevel", text.text);
        Assert.Equal(new[] { true, true, false }, icons.Select(i => i.gameObject.activeSelf));
        // Showing the walkthrough also pauses the running level.
        Assert.True(GameLevel.Instance.Paused);

        // Completing Level1 unlocks Level2, so the next Show moves to it.
        Profile.SetLevelResult("Level1", new LevelResult { Complete = true });
        walkthrough.Show();
        Assert.Equal("Second level", text.text);
        Assert.Equal(0, EngineHost.Exceptions);
    }

    [Fact]
    public void WalkthroughFromALevelPreselectsItsEntryOnlyWhenUnlocked()
    {
        var second = Config("2");
        // A running level on the second config makes ShowFromLevel aim at the second entry.
        Make<GameLevel>("_levelConfig", second);
        var (walkthrough, image, text, _) = MakeWalkthrough(Config("1"), second);
        walkthrough.ShowFromLevel();
        // While that entry is locked nothing is selected: the image turns clear and the
        // description empty.
        Assert.Equal((Color.clear, ""), (image.color, text.text));

        Profile.SetLevelResult("Level1", new LevelResult { Complete = true });
        walkthrough.ShowFromLevel();
        Assert.Equal("Second level", text.text);
        var screenshot = image.sprite;
        // A repeated ShowFromLevel keeps the very same sprite object.
        walkthrough.ShowFromLevel();
        Assert.Same(screenshot, image.sprite);
    }

    [Fact]
    public void ACorruptedProfileShowsTheNoticeOnceWithThePlayersNameAndTheEmptyProfileBecomesActive()
    {
        // An unparsable profile file that active.txt names as active sets up the failure.
        File.WriteAllText(Path.Combine(ProfileManager.ProfilesPath, "profile_Bob.json"), "{ not json");
        File.WriteAllText(Path.Combine(ProfileManager.ProfilesPath, "active.txt"), "Bob");
        Localize("UI_profile_error;The profile of %PLAYER_NAME% is damaged");
        var text = Ui<TextMeshProUGUI>();
        var notice = MakeWindow<ProfileErrorWindow>("_text", text, "_textKey", "UI_profile_error");
        // Initializing the profile system must find the damaged file, put the player name into the
        // notice and activate a profile with an empty name.
        global::Profile.CountryHeroesPlayerProfile.Initialize();
        Run(0.3f);
        Assert.Equal("The profile of Bob is damaged", text.text);
        Assert.True(Panel(notice).activeSelf);
        Assert.Equal("", Profile.PlayerName);
        notice.Close();
        Run(0.3f);
        Assert.False(Panel(notice).activeSelf);
    }

    [Theory]
    [InlineData("greeting", "Hello\nthere")]
    [InlineData("no_such_key", "")]
    [InlineData("", "")]
    public void LocalizedTextShowsTheKeysTextWithLineBreaks(string key, string expected)
    {
        Localize("greeting;Hello\\nthere");
        var text = Make<LocalizedTextMesh>("_localizationKey", key);
        Assert.Equal(expected, text.GetComponent<TextMeshProUGUI>().text);
    }
}
