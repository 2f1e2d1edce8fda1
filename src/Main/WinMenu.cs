/*
 * Showing the window records the win. Stars come from the play time checked against the config's
 * limits. The result is saved under the active scene's name with the higher of the new and stored
 * star counts. The profile is then set active under its own name, and a LevelUnlockEvent for the
 * scene goes out before the window opens.
 */
using System;
using Belmera.Common.Events;
using Belmera.Common.Profiles;
using Belmera.Utils.Singleton;
using Level;
using Map;
using Profile;
using UnityEngine.SceneManagement;

namespace Main
{
    /// <summary>
    /// The victory window; showing it records the level as complete with the stars earned by the
    /// play time, never fewer than before.
    /// </summary>
    public class WinMenu : Window
    {
        public override void Show()
        {
            var level = SceneSingleton<Belmera.Game.Level.Level>.Instance;
            var config = (CountryHeroesLevelConfig)level.LevelConfig;
            var time = level.PlayTime;
            // The limits are tried from three stars down. With limits of 60, 120 and 180 seconds,
            // a time of 90 gives 2 stars and 200 gives 0.
            var stars = time <= config.ThreeStarsTime ? 3 : time <= config.TwoStarsTime ? 2 : time <= config.OneStarTime ? 1 : 0;
            var scene = SceneManager.GetActiveScene().name;
            var profile = ProfileManager.Instance.GetActiveProfile<CountryHeroesPlayerProfile>();
            // Keeps the best result: a replay that earns 1 star leaves a stored 3.
            var best = Math.Max(stars, profile.GetLevelResult(scene).StarsCount);
            profile.SetLevelResult(scene, new LevelResult { Complete = true, StarsCount = best });
            ProfileManager.Instance.SetActiveProfile<CountryHeroesPlayerProfile>(profile.PlayerName);
            // Dispatched after the result is set, so LevelCheck buttons that read this scene's
            // result see it as complete.
            EventManager.Instance.DispatchEvent(new LevelUnlockEvent(scene));
            base.Show();
        }
    }
}
