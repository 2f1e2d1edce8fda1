/*
 * Per-level settings asset for this game, created from the asset menu and filled in the Inspector.
 * The serialized fields are exposed through read-only properties. The overrides of the base
 * LevelConfig make resources unlimited, give no lose conditions, and expose the win goals, dialogs
 * and tutorials as level conditions. HeroesSelection reads the hero arrival times, the restricted
 * heroes, the start trigger and the level number from this asset to build its selection window and
 * to decide when to open it.
 */
using System.Collections.Generic;
using Belmera.Common.Localization;
using Belmera.Game.Bonuses;
using Belmera.Game.Level;
using Belmera.Common.Triggers;
using UnityEngine;

using Level.Dialogs;
using Level.Tutorial;
namespace Level
{
    [CreateAssetMenu(menuName = "CountryHeroes/LevelConfig")]
    public class CountryHeroesLevelConfig : LevelConfig
    {
        /// <summary>
        /// Returned as is by CheatResourcesNames; the same array instance is shared by every
        /// caller.
        /// </summary>
        private readonly string[] _debugCheatResourcesNames = { "Food", "Wood", "Gold", "Rope" };
        
        /// <summary>
        /// One entry per hero slot, in seconds. HeroesSelection sizes its slot selection from this
        /// array's length and waits each value before spawning that slot's hero. An empty array
        /// makes the level start without showing the selection window.
        /// </summary>
        [SerializeField] private float[] _heroTimeOfArrival;
        /// <summary>
        /// Hero prefabs listed here are matched by reference, and their icons are hidden in the
        /// selection window.
        /// </summary>
        [SerializeField] private GameObject[] _restrictedHeroes;
        [SerializeField, LocalizationKey] private string _levelPrefixKey;
        [SerializeField] private string _levelNum;

        [SerializeField] private float _threeStarsTime;
        [SerializeField] private float _twoStarsTime;
        [SerializeField] private float _oneStarTime;
        [SerializeField] private int _bestScore;
        [SerializeField] private List<LevelGoal> _winConditions;
        [SerializeField] private Bonus[] _restrictedBonuses;
        [SerializeField] private List<Dialog> _dialogs;
        [SerializeField] private List<Level.Tutorial.Tutorial> _tutorials;
        
        [SerializeField] private BaseTrigger _levelStartTrigger;
        [SerializeField] private BaseTrigger _levelEndTrigger;

        [SerializeField]
        private bool _isBonus;

        
        public override bool ResourcesAreLimited => false;
        public override IEnumerable<string> CheatResourcesNames => _debugCheatResourcesNames;
        public override IEnumerable<LevelCondition> WinConditions => _winConditions;
        /// <summary>
        /// A new empty list is built on each access, so the level never has a lose condition.
        /// </summary>
        public override IEnumerable<LevelCondition> LooseConditions => new List<LevelCondition>();
        /// <summary>
        /// List&lt;Dialog&gt; and List&lt;Tutorial&gt; only convert to
        /// IEnumerable&lt;LevelCondition&gt; because those types are reference types derived from
        /// LevelCondition.
        /// </summary>
        public override IEnumerable<LevelCondition> Dialogs => _dialogs;
        public override IEnumerable<LevelCondition> Tutorials => _tutorials;
        
        public float ThreeStarsTime => _threeStarsTime;
        public float TwoStarsTime => _twoStarsTime;
        public float OneStarTime => _oneStarTime;
        public int BestScore => _bestScore;
        public string LevelPrefixKey => _levelPrefixKey;
        public string LevelNum => _levelNum;
        public Bonus[] RestrictedBonuses => _restrictedBonuses;
        public BaseTrigger LevelStartTrigger => _levelStartTrigger;
        public BaseTrigger LevelEndTrigger => _levelEndTrigger;
        public float[] HeroTimeOfArrival => _heroTimeOfArrival;
        public GameObject[] RestrictedHeroes => _restrictedHeroes;
        public bool IsBonus => _isBonus;
    }
}
