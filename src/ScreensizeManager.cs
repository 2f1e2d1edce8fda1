/*
 * Sets the game window's size, mode and position from the active profile and keeps one running
 * instance. Init takes an exclusive lock file in the profiles folder and quits if it can't. It
 * then initializes the profile type, records the window title and starts the screen check, which
 * ends by loading the Splash scene. The check resizes in steps with short real-time waits, then
 * picks fullscreen or a centered window. The Win32 helpers find the window by the static title
 * they share.
 */
using Profile;
using Belmera.Common.Profiles;
using Belmera.Common.SceneManagement;
using Belmera.Utils.Singleton;
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

public class ScreensizeManager : ApplicationSingleton<ScreensizeManager>
{
    // Aspect ratio
    public static float FactAspectRatio = (float)4 / 3;
    public static float TargetAspectRatio = (float)4 / 3;


    // Window parameters
    private static int windowWidth;
    private static int windowHeight;

    [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
    static extern bool SetWindowPos(IntPtr hwnd, int hWndInsertAfter, int x, int Y, int cx, int cy, int wFlags);


    [DllImport("user32.dll", EntryPoint = "FindWindow")]
    public static extern IntPtr FindWindow(System.String className, System.String windowName);

    [DllImport("user32.dll", EntryPoint = "SetWindowText", CharSet = CharSet.Unicode)]
    public static extern bool SetWindowText(System.IntPtr hwnd, System.String lpString);

    private static string windowName;

    public void CheckScreenSize()
    {
        StartCoroutine(DoCheckScreenSize());
    }

    /// <summary>
    /// Flag 1 is SWP_NOSIZE, so when either size is zero only the position changes; with both sizes
    /// set the window is also resized.
    /// </summary>
    public static void SetPosition(int x, int y, int resX = 0, int resY = 0)
    {
        var window = FindWindow(null, windowName);

        SetWindowPos(window, 0, x, y, resX, resY, (resX * resY == 0) ? 1 : 0);
    }

    /// <summary>
    /// The window is found by its old title before renaming, and the new title is stored so later
    /// lookups still find it.
    /// </summary>
    public static void SetWindowTitle(string title)
    {
        var window = FindWindow(null, windowName);
        SetWindowText(window, title);
        windowName = title;
    }

    private IEnumerator DoCheckScreenSize(bool next = false)
    {
        // Real-time waits are not affected by the game's time scale.
        var wait = new WaitForSecondsRealtime(0.1f);

        var profile = ProfileManager.Instance.GetActiveProfile<CountryHeroesPlayerProfile>();
        Screen.SetResolution(1024, 768, false);
        yield return wait;
        Screen.SetResolution(1920, 1080, true);
        yield return wait;
        if (profile.Fullscreen)
        {
            Screen.fullScreen = true;
            Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
            // The ratio is clamped between 4:3 and 16:9 and the width is rebuilt from the screen
            // height; on a 2560x1080 screen 2.37 becomes 1.78, giving 1920x1080.
            FactAspectRatio = (float)Screen.currentResolution.width / Screen.currentResolution.height;
            TargetAspectRatio = Mathf.Clamp(FactAspectRatio, 4f / 3f, 16f / 9f);
            Screen.SetResolution((int)(Screen.currentResolution.height * TargetAspectRatio), Screen.currentResolution.height, Screen.fullScreenMode);
        }
        else
        {
            Screen.fullScreen = false;
            Screen.fullScreenMode = FullScreenMode.Windowed;
            // On a 1920x1080 desktop the height is min(768, 880) = 768 and the width (int)(768 *
            // 1.78) = 1365; the centering below then places the window at (277, 156).
            windowHeight = Mathf.Min(768, Screen.currentResolution.height - 200);
            FactAspectRatio = (float)Screen.currentResolution.width / Screen.currentResolution.height;
            TargetAspectRatio = Mathf.Clamp(FactAspectRatio, 4f / 3f, 16f / 9f);
            // In windowed mode the fact ratio also takes the clamped value.
            FactAspectRatio = TargetAspectRatio;
            windowWidth = (int)(windowHeight * TargetAspectRatio);
            Screen.SetResolution(windowWidth, windowHeight, Screen.fullScreenMode);
        }
        yield return wait;
        if (!ProfileManager.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().Fullscreen)
        {
            SetPosition((Screen.currentResolution.width - windowWidth) / 2, (Screen.currentResolution.height - windowHeight) / 2);
        }
        if (next)
        {
            SceneSwitcher.Instance.SwitchScene("Splash");
        }
    }

    static Stream _stream;

    protected override void Init()
    {
        var lockPath = Path.Combine(ProfileManager.ProfilesPath, "unique.tmp");
        try
        {
            // FileShare.None makes a second open of the same file fail, so a second running copy
            // lands in the catch and quits; the stream stays open until OnDestroy closes it.
            _stream = File.Open(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            
            if (!_stream.CanWrite)
            {
                UnityEngine.Application.Quit();
            }
        }
        catch (Exception)
        { 
            UnityEngine.Application.Quit();
        }

        CountryHeroesPlayerProfile.Initialize();

        windowName = Application.productName;
        StartCoroutine(DoCheckScreenSize(true));
    }

    protected override void OnDestroy()
    {
        _stream?.Close();
    }

}
