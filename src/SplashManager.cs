/*
 * Runs the splash sequence before the main scene. Awake makes the stored profile active again and
 * sets the window title from localization. It also turns cheats on if a marker file exists in
 * streaming assets. Start reads the splash list from a config file into a queue. One coroutine
 * then loads every queued image and hands over to another that dequeues and shows them in turn
 * with fades. When the queue is empty the Main scene is loaded, and a click, when allowed,
 * interrupts the current splash.
 */
using DG.Tweening;
using Profile;
using Belmera.Common;
using Belmera.Common.Localization;
using Belmera.Common.Profiles;
using Belmera.Common.SceneManagement;
using Belmera.Utils.Singleton;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class SplashManager : MonoBehaviour
{
    [SerializeField] private Image _logo;

    private Queue<SplashImage> _splashes;
    public const string MAIN_SCENE = "Main";
    private class SplashImage
    {
        public string ImageName;
        public float Duration;
        public Sprite Image;
        public bool Stretch;
    }
    private Coroutine _splashCoroutine;

    private bool _canSkip;

    private void Awake()
    {
        _canSkip = true;
        CountryHeroesPlayerProfile.Initialize();
        ProfileManager.Instance.SetActiveProfile<CountryHeroesPlayerProfile>(
            ProfileManager.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().PlayerName);
        ScreensizeManager.SetWindowTitle(LocalizationManager.Instance.GetString("application_name"));
        if (File.Exists(Path.Combine(Application.streamingAssetsPath, "JordanIsADirtyCheater")))
        {
            Cheats.Enabled = true;
        }
    }

    private void Start()
    {
        _splashes = new Queue<SplashImage>();
        var splashLines = File.ReadAllLines(Path.Combine(Path.Combine(Application.streamingAssetsPath, "Splash"), "config.csv"));
        foreach (var splashConfigLine in splashLines)
        {
            // Blank lines and lines starting with '#' are skipped.
            if (string.IsNullOrWhiteSpace(splashConfigLine) || splashConfigLine[0] == '#')
            {
                continue;
            }

            // Each line is name;duration in seconds;stretch, such as "logo.png;2.5;true"; the
            // duration always has a dot, whatever the culture.
            var split = splashConfigLine.Split(';');
            var splash = new SplashImage()
            {
                ImageName = split[0],
                Duration = float.Parse(split[1], CultureInfo.InvariantCulture),
                Stretch = bool.Parse(split[2]),
            };
            _splashes.Enqueue(splash);
        }

        _splashCoroutine = StartCoroutine(LoadSplashes(_splashes));
    }

    private IEnumerator LoadSplashes(IEnumerable<SplashImage> splashes)
    {
        // The queue is only enumerated here, not emptied, so every image still queued is loaded
        // before any is shown.
        foreach (var item in splashes)
        {
            using var localFile = new WWW("file://" + Path.Combine(Application.streamingAssetsPath, "Splash/" + item.ImageName));
            yield return localFile;
            var texture = localFile.texture;
            // A pivot of Vector2.zero puts the sprite's origin at its bottom-left corner.
            item.Image = Sprite.Create(texture as Texture2D, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
        }

        // From here on _splashCoroutine tracks the display coroutine, so a click stops the showing
        // rather than the loading.
        _splashCoroutine = StartCoroutine(ShowNextSplash());
    }

    public void ClickSplash()
    {
        // _canSkip stays false through the 0.2 second fade, so repeated clicks in that time are
        // ignored.
        if (!_canSkip)
        {
            return;
        }

        _canSkip = false;
        // The click stops the running coroutine and restarts the loading after a 0.2 second fade;
        // splashes already dequeued stay removed, so a click skips to the next one.
        StopCoroutine(_splashCoroutine);
        StartCoroutine(ShowNextSplashClick());
    }

    private IEnumerator ShowNextSplashClick()
    {
        _logo.DOFade(0, 0.2f);

        yield return new WaitForSeconds(0.2f);

        _splashCoroutine = StartCoroutine(LoadSplashes(_splashes));

        _canSkip = true;
    }

    private IEnumerator ShowNextSplash()
    {
        // The 0.5 s fade-in overlaps the Duration wait, and the 1 s pause covers the 0.5 s
        // fade-out, so a 2.5 s entry takes 3.5 s in all.
        while (_splashes.Count > 0)
        {
            var splash = _splashes.Dequeue();
            _logo.sprite = splash.Image;
            if (splash.Stretch)
            {
                // Stretching sizes the logo to this object's own rect; otherwise the logo keeps
                // the sprite's pixel size.
                _logo.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (transform as RectTransform).rect.width);
                _logo.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (transform as RectTransform).rect.height);
            }
            else
            {
                _logo.SetNativeSize();
            }



            _logo.color = Color.white;
            _logo.DOFade(1, 0.5f);

            yield return new WaitForSeconds(splash.Duration);

            _logo.DOFade(0, 0.5f);

            yield return new WaitForSeconds(1);
        }

        SceneSwitcher.Instance.SwitchScene(MAIN_SCENE);
    }

}
