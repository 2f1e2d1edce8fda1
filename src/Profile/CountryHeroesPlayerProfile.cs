using System.Linq;
using Belmera.Common.Audio;
using Belmera.Common.Profiles;

namespace Profile
{
    /// <summary>
    /// The player's profile: the options and the persistent resources, with the tutorial on for a
    /// new player.
    /// </summary>
    public class CountryHeroesPlayerProfile : PlayerProfile
    {
        public float MusicVolume { get; set; } = 1;
        public float SoundVolume { get; set; } = 1;
        public bool Fullscreen { get; set; } = true;
        public bool SystemCursor { get; set; }

        public CountryHeroesPlayerProfile()
        {
            PersistentResources["tutorial"] = 1;
        }

        /// <summary>
        /// Sum of the persistent resources named prefix followed by a number, such as "Shield48".
        /// </summary>
        public int GetPersistentResourcesCount(string prefix)
        {
            return (int)PersistentResources
                .Where(resource => resource.Key.StartsWith(prefix) && int.TryParse(resource.Key.Substring(prefix.Length), out _))
                .Sum(resource => resource.Value);
        }

        /// <summary>
        /// Loads the active profile and applies its volumes.
        /// </summary>
        public static void Initialize()
        {
            var profile = ProfileManager.Instance.GetActiveProfile<CountryHeroesPlayerProfile>();
            AudioManager.Instance.SetSoundVolume(profile.SoundVolume);
            AudioManager.Instance.SetMusicVolume(profile.MusicVolume);
        }
    }
}
