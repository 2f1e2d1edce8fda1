/*
 * Drives the start-up sequence from the boot scene. It covers the screen size manager's
 * single-instance lock and window sizing, the preloader bar during a scene switch, the splash
 * sequence with its config file and cheat flag, and window titling through native window lookups.
 * Each test first prepares files, culture or the host's monitor, then creates the component. It
 * advances simulated time with Run or Frames before asserting on screen, scene and host state.
 */
using System;
using System.Globalization;
using System.IO;
using Belmera.Common;
using Belmera.Common.Profiles;
using Belmera.Common.SceneManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class StartTests : GameTest
{
    public StartTests() : base("Boot")
    {
    }

    /// <summary>
    /// The lock file in the profiles folder that a running instance holds open exclusively.
    /// </summary>
    private static string LockFile => Path.Combine(ProfileManager.ProfilesPath, "unique.tmp");

    [Fact]
    public void BootTakesTheLockFitsAWindowAndSwitchesToSplash()
    {
        Profile.Fullscreen = false;
        ProfileManager.Instance.SetActiveProfile<Profile.CountryHeroesPlayerProfile>("");
        EngineHost.Monitor = new Resolution { width = 1600, height = 900 };
        Make<ScreensizeManager>();
        // Opening the file with FileShare.None throws here, which shows the manager takes the lock
        // as soon as it is created.
        Assert.Throws<IOException>(() => File.Open(LockFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None));
        Run(1);
        // A 1600 by 900 monitor in windowed mode gives a 1244 by 700 window, and boot then moves
        // on to Splash without quitting.
        Assert.Equal((1244, 700, false), (Screen.width, Screen.height, Screen.fullScreen));
        Assert.Equal("Splash", SceneManager.GetActiveScene().name);
        Assert.False(EngineHost.QuitCalled);
    }

    [Fact]
    public void BootFillsTheMonitorHeightAtTheClampedAspectInFullScreen()
    {
        // A 2560 by 1080 monitor is wider than allowed, so the height stays 1080 and the width
        // becomes 1080 × 16 / 9 = 1920.
        EngineHost.Monitor = new Resolution { width = 2560, height = 1080 };
        Make<ScreensizeManager>();
        Run(1);
        Assert.Equal((1920, 1080, true), (Screen.width, Screen.height, Screen.fullScreen));
    }

    [Fact]
    public void ASecondCopyQuitsWhileTheLockIsHeld()
    {
        // Holding the lock here stands for another running copy; creating the manager must then
        // ask the host to quit.
        using (File.Open(LockFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
        {
            Make<ScreensizeManager>();
        }
        Assert.True(EngineHost.QuitCalled);
    }

    [Fact]
    public void PreloaderFollowsHalfTheLoadThenFillsHidesAndShowsItsText()
    {
        var preloader = Build("Preloader", null, typeof(Preloader));
        var bar = Build("Bar", preloader.transform, typeof(Image)).GetComponent<Image>();
        var text = Build("Text", preloader.transform);
        bar.gameObject.SetActive(true);
        Set(preloader.GetComponent<Preloader>(), "_progress", bar, "_text", text);
        preloader.SetActive(true);
        // The preloader hides itself on activation until a switch begins.
        Assert.False(preloader.activeSelf);

        SceneSwitcher.Instance.SwitchScene("Map");
        Assert.True(preloader.activeSelf);
        Assert.Equal(0, bar.fillAmount);
        EngineHost.Frames(4);
        // After four frames the bar reads 0.45, half of a load progress of 0.9, while the new
        // scene is already active.
        Assert.Equal(0.45f, bar.fillAmount, 3);
        Assert.Equal("Map", SceneManager.GetActiveScene().name);
        // The preloader stays up through 0.6 s; within the next 0.3 s the bar fills, the preloader
        // hides and its text child is switched on.
        Run(0.6f);
        Assert.True(preloader.activeSelf);
        Run(0.3f);
        Assert.True(bar.fillAmount >= 1);
        Assert.False(preloader.activeSelf);
        Assert.True(text.activeSelf);
    }

    private static (SplashManager, Image) Splash()
    {
        var canvas = Build("Canvas");
        var logo = Build("Logo", canvas.transform, typeof(Image));
        logo.SetActive(true);
        var splash = canvas.AddComponent<SplashManager>();
        Set(splash, "_logo", logo.GetComponent<Image>());
        canvas.SetActive(true);
        return (splash, logo.GetComponent<Image>());
    }

    [Fact]
    public void SplashTitlesTheWindowShowsEachImageWithFadesAndAClickSkipsToTheNext()
    {
        Localize("application_name;Heroes Title");
        // An empty file with this name in streaming assets is what turns cheats on.
        File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "JordanIsADirtyCheater"), "");
        var (splash, logo) = Splash();
        Assert.True(Cheats.Enabled);
        // The window title becomes the localized application name.
        Assert.NotEqual(IntPtr.Zero, ScreensizeManager.FindWindow(null, "Heroes Title"));

        Run(0.2f);
        // The first splash image is 64 pixels wide but laid out at 100; after the click, the next
        // image, 32 wide, is laid out at its own width.
        Assert.Equal(64, logo.sprite.texture.width);
        Assert.Equal(100, logo.rectTransform.rect.width);
        Run(1.2f);
        // After 1.4 s the first image is already fading out.
        Assert.True(logo.color.a < 1);
        var loads = 0;
        // Counting loads checks that Main is loaded only once.
        SceneManager.sceneLoaded += (scene, mode) => loads++;
        splash.ClickSplash();
        Run(0.3f);
        Assert.Equal(32, logo.sprite.texture.width);
        Assert.Equal(32, logo.rectTransform.rect.width);
        // Main comes only after the last image's full time, not 1.5 s after the click.
        Run(1.5f);
        Assert.NotEqual("Main", SceneManager.GetActiveScene().name);
        Run(1.5f);
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
        Assert.Equal(1, loads);
        Assert.Equal(0, EngineHost.Exceptions);
    }

    [Fact]
    public void SplashWithoutTheCheatsFileLeavesCheatsOffAndReadsDotsInACommaCulturePastBlankLines()
    {
        // A culture with comma decimals and dot grouping checks that splash durations written with
        // dots still parse; the appended row also follows a blank line that must be skipped.
        var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        (comma.NumberFormat.NumberDecimalSeparator, comma.NumberFormat.NumberGroupSeparator) = (",", ".");
        CultureInfo.CurrentCulture = comma;
        File.AppendAllText(Path.Combine(Application.streamingAssetsPath, "Splash", "config.csv"), "\nlogo.png;1.5;true\n");
        Splash();
        Assert.False(Cheats.Enabled);
        // Seven seconds is enough for the whole sequence to reach Main.
        Run(7);
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void WindowsSetTitleRenamesTheWindowFoundByTheProductName()
    {
        Assert.NotEqual(IntPtr.Zero, ScreensizeManager.FindWindow(null, "Heroes"));
        // SetWindowTitle finds the window by the product name and renames it, so the old title no
        // longer matches.
        WindowsSetTitle.SetWindowTitle("Renamed");
        Assert.NotEqual(IntPtr.Zero, ScreensizeManager.FindWindow(null, "Renamed"));
        Assert.Equal(IntPtr.Zero, ScreensizeManager.FindWindow(null, "Heroes"));
        // Puts the original title back for later tests that look the window up by it.
        ScreensizeManager.SetWindowText(ScreensizeManager.FindWindow(null, "Renamed"), "Heroes");
    }
}
