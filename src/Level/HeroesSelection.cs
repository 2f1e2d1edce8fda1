/*
 * Window in which the player assigns heroes to arrival slots before the level starts. Start hides
 * restricted heroes, puts the icons at their home positions, sets each slot's arrival time and
 * skill sprites, and opens the window after the level's start trigger fires, or three frames later
 * if there is none. _selectedIndices maps each slot to a hero. HeroSlot drops and clicks edit it,
 * and CheckOkButton enables OK only when every slot is filled. SelectHeroes starts the level and
 * spawns each chosen hero after its slot's delay. On one level, a three-step tutorial runs
 * alongside the selection.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using Level.Bonuses;
using Level.Tutorial;
using Profile;
using Belmera.Common.Events;
using Belmera.Common.Localization;
using Belmera.Common.Profiles;
using Belmera.Common.Triggers;
using Belmera.Utils.Singleton;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


using Level.Dialogs;
namespace Level
{
    public class HeroesSelection : Window
    {
        [SerializeField] private BonusesContainer _bonusesContainer;
        
        [SerializeField] private GameObject[] _heroesPrefabs;
        [SerializeField] private GameObject _maximizeButton;
        
        [SerializeField] private Sprite[] _skillSprites;
        [SerializeField] private Sprite[] _skillDisabledSprites;
        [SerializeField] private Image[] _skillImages;
        [SerializeField] private Image[] _skillDisabledImages;

        [SerializeField] private SelectionSlot[] _slots;
        [SerializeField] private GameObject[] _allHeroes;
        [SerializeField] private GameObject[] _activeHeroes;
        [SerializeField] private Button _okButton;

        [SerializeField] private GameObject _tutorialTitle;
        [SerializeField] private GameObject _resizeButton;
        [SerializeField] private GameObject _tutorialOKButton;
        [SerializeField] private GameObject[] _tutorialArrows;

        /// <summary>
        /// 0 means the tutorial is not running. NextTutorStep moves it to 1 and beyond.
        /// </summary>
        private int _tutorStep;
        
        /// <summary>
        /// Position i is slot i, and the value is an index into _heroesPrefabs and _activeHeroes,
        /// or null for an empty slot. The length equals the number of arrival times.
        /// </summary>
        private int?[] _selectedIndices;

        private ITriggerHandler _startTrigger;
        
        private GameObject _heroesStart;

        private void Start()
        {
            _okButton.interactable = false;

            _heroesStart = GameObject.FindGameObjectWithTag("HeroesStart");
            
            SceneSingleton<EventManager>.Instance.AddEventListener<TriggerHandlerEvent>(OnTriggerHandlerEvent);
            // The cast requires the level's config to be a CountryHeroesLevelConfig; any other
            // type throws InvalidCastException.
            var levelConfig = (CountryHeroesLevelConfig)SceneSingleton<Belmera.Game.Level.Level>.Instance.LevelConfig;
            
            // With a start trigger, Show runs only when this handler reports Triggered in
            // OnTriggerHandlerEvent.
            if(levelConfig.LevelStartTrigger != null)
            {
                _startTrigger = levelConfig.LevelStartTrigger.GetHandler();
                _startTrigger.Start();
            }
            else
            {
                StartCoroutine(DelayedShow());
            }

            var heroTimeOfArrivals = levelConfig.HeroTimeOfArrival;
            var restrictedHeroes = levelConfig.RestrictedHeroes;
            _selectedIndices = new int?[heroTimeOfArrivals.Length];
            // The loop runs over _heroesPrefabs, so _activeHeroes, _allHeroes, _slots and both
            // image arrays need at least as many entries. Slots past the configured arrival times
            // get -1.
            for (int i = 0; i < _heroesPrefabs.Length; i++)
            {
                _activeHeroes[i].SetActive(!restrictedHeroes.Contains(_heroesPrefabs[i]));
                // The positions in _allHeroes are the home spots that icons return to when they
                // leave a slot.
                _activeHeroes[i].transform.localPosition = _allHeroes[i].transform.localPosition;
                _slots[i].SetArrivalTime(i < heroTimeOfArrivals.Length
                    ? heroTimeOfArrivals[i]
                    : -1);

                // The hero's bonus level indexes the sprite arrays, so both need one sprite per
                // possible level.
                _skillImages[i].sprite =
                    _skillSprites[_bonusesContainer.GetHeroBonusLevel(_heroesPrefabs[i])];
                _skillDisabledImages[i].sprite =
                    _skillDisabledSprites[_bonusesContainer.GetHeroBonusLevel(_heroesPrefabs[i])];
            }
        }

        private void OnTriggerHandlerEvent(TriggerHandlerEvent triggerHandlerEvent)
        {
            if (triggerHandlerEvent.EventSubtype != TriggerHandlerEventType.Triggered) return;
            // Triggered events from any other handler are ignored.
            if (triggerHandlerEvent.Target != _startTrigger) return;

            Show();
        }

        private IEnumerator DelayedShow()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            Show();
        }

        public override void Show()
        {
            _maximizeButton.SetActive(false);
            // With no arrival times there are no slots to fill, so the level starts at once and
            // the window never opens.
            if (((CountryHeroesLevelConfig)SceneSingleton<Belmera.Game.Level.Level>.Instance.LevelConfig).HeroTimeOfArrival.Length == 0)
            {
                ((CountryHeroesLevel)SceneSingleton<Belmera.Game.Level.Level>.Instance).CanStart = true;
                SceneSingleton<Belmera.Game.Level.Level>.Instance.Paused = false;
                SceneSingleton<Belmera.Game.Level.Level>.Instance.Started = true;
                return;
            }
            base.Show();

            // True when the profile's persistent "tutorial" count is at least float.Epsilon.
            var isTutorial = !(SceneSingleton<ProfileManager>.Instance.GetActiveProfile<CountryHeroesPlayerProfile>()
                .GetPersistentResourceCount("tutorial") < float.Epsilon);
            if (((CountryHeroesLevelConfig)SceneSingleton<Belmera.Game.Level.Level>.Instance.LevelConfig).LevelNum == "6" && isTutorial)
            {
                if (!SceneManager.GetActiveScene().name.Contains("51"))
                {
                    // Resetting the step to 0 makes the next call show step 1.
                    _tutorStep = 0;
                    NextTutorStep();
                }
            }
              
            
        }

        public void ShowTooltip(GameObject heroSlot)
        {
            // A hero icon's position in _activeHeroes selects the prefab at the same position,
            // whose bonus is described.
            var bonus = _bonusesContainer.GetHeroBonus(_heroesPrefabs[System.Array.IndexOf(_activeHeroes, heroSlot)]);
            var str = $"<b>{SceneSingleton<LocalizationManager>.Instance.GetString(bonus.titleKey)}</b>\n" +
                      $"{SceneSingleton<LocalizationManager>.Instance.GetString(bonus.descriptionKey)}";
            SceneSingleton<Tooltip>.Instance.Show(null, str, heroSlot.transform, -1, false, 0);
        }

        /// <summary>
        /// Click handling toggles a hero. If the hero is already in a slot, the icon animates home
        /// and the slot is cleared. Otherwise the hero takes the first empty slot: with slots [2,
        /// null, null], clicking hero 5 gives [2, 5, null]. If every slot is full, the icon goes
        /// back home.
        /// </summary>
        public void DropHeroSlot(GameObject heroSlot, bool isClick)
        {
            var index = System.Array.IndexOf(_activeHeroes, heroSlot);

            var isPlaced = false;
            
            // Comparing int? with int is false for null entries, so empty slots never match.
            for (var i = 0; i < _selectedIndices.Length; ++i)
            {
                if (_selectedIndices[i] == index)
                {
                    _activeHeroes[_selectedIndices[i].Value].transform.DOLocalMove(
                        _allHeroes[_selectedIndices[i].Value].transform.localPosition, 0.2f);
                    _selectedIndices[i] = null;

                    CheckOkButton();
                    return;
                }
            }
            for (var i = 0; i < _selectedIndices.Length; ++i)
            {
                if (_selectedIndices[i] == null)
                {
                    _selectedIndices[i] = index;
                    isPlaced = true;
                    
                    heroSlot.transform.DOLocalMove(_slots[i].transform.localPosition, 0.2f);
                    break;
                }
            }

            CheckOkButton();
            
            if (isPlaced)
            {
                return;
            }
            
            heroSlot.transform.DOLocalMove(_allHeroes[index].transform.localPosition, 0.2f);
        }
        
        /// <summary>
        /// Drag handling. The hero first loses any slot it held, then goes to the first active slot
        /// whose local position lies within one icon width of the icon. With a width of 100, a
        /// distance of 80 places it and 120 does not. Any hero already in that slot is sent home
        /// and replaced. With no slot in reach, the icon returns home.
        /// </summary>
        public void DropHeroSlot(GameObject heroSlot)
        {
            var index = System.Array.IndexOf(_activeHeroes, heroSlot);
            

            var isPlaced = false;
            for (var i = 0; i < _selectedIndices.Length; ++i)
            {
                if (_selectedIndices[i] == index)
                {
                    _selectedIndices[i] = null;
                }
            }
            
            var rect = (RectTransform)heroSlot.transform;
            
            for (var i = 0; i < _slots.Length; ++i)
            {
                if (!_slots[i].isActiveAndEnabled) continue;
                if (Vector3.Distance(_slots[i].transform.localPosition, heroSlot.transform.localPosition) <= rect.rect.width)
                {
                    isPlaced = true;
                    heroSlot.transform.DOLocalMove(_slots[i].transform.localPosition, 0.2f);
                    // If the slot held this same hero, it was already cleared above, so nothing is
                    // sent home here.
                    if (_selectedIndices[i] != null)
                    {
                        _activeHeroes[_selectedIndices[i].Value].transform.DOLocalMove(
                            _allHeroes[_selectedIndices[i].Value].transform.localPosition, 0.2f);
                    }
                    _selectedIndices[i] = index;
                    break;
                    
                }
                
            }
            CheckOkButton();
            if (isPlaced)
            {
                return;
            }
            
            heroSlot.transform.DOLocalMove(_allHeroes[index].transform.localPosition, 0.2f);
        }

        private void CheckOkButton()
        {
            // The OK button stays disabled while any slot is empty; with no slots at all, Any is
            // false and OK is enabled.
            if (_selectedIndices.Any(selectedIndex => selectedIndex == null))
            {
                _okButton.interactable = false;
            }
            else
            {
                // While the tutorial runs, each call with every slot filled advances the tutorial
                // a step.
                if (_tutorStep > 0)
                {
                    NextTutorStep();
                }
                _okButton.interactable = true;
                
            }
        }

        /// <summary>
        /// Relies on every slot being filled, as CheckOkButton requires before enabling OK; .Value
        /// on a null entry would throw.
        /// </summary>
        public void SelectHeroes()
        {
            ((CountryHeroesLevel)SceneSingleton<Belmera.Game.Level.Level>.Instance).CanStart = true;
            SceneSingleton<Belmera.Game.Level.Level>.Instance.Paused = false;
            SceneSingleton<Belmera.Game.Level.Level>.Instance.Started = true;
            for (var i = 0; i < _selectedIndices.Length; ++i)
            {
                
                // One coroutine per slot. The delays all count from this call, so a hero with
                // arrival time 5 appears 5 s after OK regardless of the others.
                StartCoroutine(SpawnHero(((CountryHeroesLevelConfig)SceneSingleton<Belmera.Game.Level.Level>.Instance.LevelConfig).HeroTimeOfArrival[i], _heroesPrefabs[_selectedIndices[i].Value]));
            }
            Close();
        }

        /// <summary>
        /// Brings back the maximize button that Show hides before closing the window.
        /// </summary>
        public void Hide()
        {
            _maximizeButton.SetActive(true);
            Close();
        }

        private IEnumerator SpawnHero(float time, GameObject heroPrefab)
        {
            yield return new WaitForSeconds(time);

            // The hero is created under the parent of the "HeroesStart" object, placed at that
            // object's position and sent into the "RunToBase" state.
            var newHero = Instantiate(heroPrefab, _heroesStart.transform.parent).GetComponent<Belmera.Game.LevelObject.LevelObject>();
            newHero.transform.position = _heroesStart.transform.position;
            newHero.CurrentStateName = "RunToBase";
            
            _bonusesContainer.ShowBonus(heroPrefab);
        }

        private void Update()
        {

        }

        public void NextTutorStep()
        {
            ++_tutorStep;
            // Step 1 shows the title and the tutorial OK button and hides the resize button. Steps
            // 2 and 3 change the text, and step 3 also swaps the arrows. Steps past 3 do nothing.
            switch (_tutorStep)
            {
                case 1:
                    _tutorialTitle.SetActive(true);
                    _tutorialTitle.GetComponentInChildren<TextMeshProUGUI>().SetText(SceneSingleton<LocalizationManager>.Instance.GetString("lvl6_t1"));
                    _tutorialOKButton.SetActive(true);
                    _resizeButton.SetActive(false);
                    break;
               case 2:
                   _tutorialTitle.GetComponentInChildren<TextMeshProUGUI>().SetText(SceneSingleton<LocalizationManager>.Instance.GetString("lvl6_t2"));
                   break;
               case 3:

                   _tutorialArrows[0].SetActive(false);
                   _tutorialArrows[1].SetActive(true);
                   _tutorialTitle.GetComponentInChildren<TextMeshProUGUI>().SetText(SceneSingleton<LocalizationManager>.Instance.GetString("lvl6_t3"));
                   break;
                   
            }
        }
    }
}
