using System;
using System.Linq;
using Belmera.Common.Profiles;
using Belmera.Game.Bonuses;
using Belmera.Game.Resources;
using Belmera.Utils.Singleton;
using Profile;
using UnityEngine;

namespace Level.Bonuses
{
    /// <summary>
    /// Per hero prefab: its bonuses by upgrade level, the upgrade resource and its bonus button.
    /// </summary>
    public class BonusesContainer : MonoBehaviour
    {
        [Serializable]
        public class HeroBonuses
        {
            public GameObject Hero;
            public BonusList Bonuses;
            public Resource Upgrade;
            public BonusButton Button;
        }

        [SerializeField] private HeroBonuses[] _heroes;

        private HeroBonuses Find(GameObject hero)
        {
            return _heroes.First(heroBonuses => heroBonuses.Hero == hero);
        }

        /// <summary>
        /// The upgrade level saved in the profile (see UpgradeBonusButton and HiddenObject).
        /// </summary>
        public int GetHeroBonusLevel(GameObject hero)
        {
            return (int)ProfileManager.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().GetPersistentResourceCount(Find(hero).Upgrade.name);
        }

        public Bonus GetHeroBonus(GameObject hero)
        {
            return Find(hero).Bonuses.bonuses[GetHeroBonusLevel(hero)];
        }

        /// <summary>
        /// Shows the hero's bonus button, unless the level restricts that bonus.
        /// </summary>
        public void ShowBonus(GameObject hero)
        {
            var bonus = GetHeroBonus(hero);
            var config = (CountryHeroesLevelConfig)SceneSingleton<Belmera.Game.Level.Level>.Instance.LevelConfig;
            if (config.RestrictedBonuses.Contains(bonus))
            {
                return;
            }
            Find(hero).Button.Show(bonus);
        }
    }
}
