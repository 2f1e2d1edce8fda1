/*
 * An application-wide loading screen driven by SceneSwitcher events. Init initializes the player
 * profile, hides the screen and subscribes to those events. During loading, real progress fills
 * only the first half of the bar. After the switch finishes, FakeAnimation fills the second half,
 * then hides the bar and shows the text. Outside the editor, destroying this object ends the
 * running process.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Profile;
using Belmera.Common.Events;
using Belmera.Common.SceneManagement;
using Belmera.Utils.Singleton;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Process = System.Diagnostics.Process;

public class Preloader : ApplicationSingleton<Preloader> {
    [SerializeField]
    private Image _progress;
    [SerializeField]
    private  GameObject _text;

    protected override void Init() {
        CountryHeroesPlayerProfile.Initialize();
        // Stays hidden until a scene switch starts.
        gameObject.SetActive(false);
        SceneSingleton<EventManager>.Instance.AddEventListener<SceneSwitcherEvent>(OnSceneSwitcherEvent);
    }

    private void OnDestroy()
    {
        if (Application.isEditor)
        {
            return;
        }
        
        // Outside the editor, destroying the preloader terminates the whole process.
        Process.GetCurrentProcess().Kill();
    }

    private void OnSceneSwitcherEvent(SceneSwitcherEvent sceneSwitcherEvent) {
        switch (sceneSwitcherEvent.EventSubtype) {
            case SceneSwitcherEventType.SceneSwitchStarted:
                _progress.fillAmount = 0;
                gameObject.SetActive(true);
                break;
            case SceneSwitcherEventType.SceneSwitchProgressChanged:
                // Maps progress onto the first half and never moves back. For example, 0.6 gives
                // 0.3, and a later report of 0.5 (0.25) is ignored.
                if (sceneSwitcherEvent.Progress * 0.5f > _progress.fillAmount) {
                    _progress.fillAmount = sceneSwitcherEvent.Progress * 0.5f;
                }
                break;
            case SceneSwitcherEventType.SceneSwitchFinished:
                // A coroutine needs an active object, so when the screen is inactive the finishing
                // animation is skipped.
                if (isActiveAndEnabled) {
                    StartCoroutine(FakeAnimation());
                }
                break;
            default:
                // Any subtype not listed above throws.
                throw new ArgumentOutOfRangeException();
        }
    }

    private IEnumerator FakeAnimation() {
        // Goes from 0.5 in steps of 0.08 every 0.1 s. The loop ends after seven steps, once the
        // bar reaches 1, about 0.7 s in all.
        _progress.fillAmount = 0.5f;
        var wait = new WaitForSeconds(0.1f);
        while (_progress.fillAmount < 1) {
            yield return wait;
            _progress.fillAmount += 0.08f;
        }
        gameObject.SetActive(false);
        _text.SetActive(true);
    }
}
