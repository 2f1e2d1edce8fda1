/*
 * Tests CountryHeroesLevel and its UI in the Level6 scene: winning and saving stars, camera size,
 * the cheat key, fireworks after dialogs, hero selection with slots, bonuses and tutorial steps,
 * bonus timing, and bonus particles. Config creates a config asset with empty lists, a Never end
 * trigger and 10/20/30-second star limits, and its arguments override any field by name. Scene
 * adds the camera and level, and given a hero count Selection builds the selection window, writing
 * every reference into HeroesSelection before activating it. Fire dispatches a Gizborn Fire event,
 * which the start and end triggers here listen for.
 */
using System.Collections.Generic;
using System.Linq;
using Belmera.Common.Audio;
using Belmera.Common.Events;
using Belmera.Common.Profiles;
using Belmera.Common.Triggers;
using Belmera.Game.Bonuses;
using Belmera.Game.Level;
using Belmera.Game.LevelObject;
using Belmera.Game.Resources;
using Level;
using Level.Bonuses;
using Level.Dialogs;
using Main;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class LevelTests : GameTest
{
    /// <summary>
    /// One array serves as both enabled and disabled skill sprites, so the index that was picked
    /// can be read straight off an image's sprite.
    /// </summary>
    private readonly Sprite[] _sprites = { new Sprite(), new Sprite() };
    /// <summary>
    /// Filled by Selection and left null in tests built without a hero count.
    /// </summary>
    private HeroesSelection _selection;
    private GameObject _window, _title;
    private GameObject[] _prefabs, _arrows;
    private HeroSlot[] _heroes;
    private SelectionSlot[] _slots;
    private BonusButton[] _buttons;
    private BonusesContainer _container;
    private Button _ok;

    /// <summary>
    /// The base is given Level6, and the win test saves and reads its level result under that same
    /// name.
    /// </summary>
    public LevelTests() : base("Level6")
    {
    }

    /// <summary>An end trigger that never fires.</summary>
    private class Never : BaseTrigger, ITriggerHandler
    {
        /// <summary>
        /// Returning itself lets one asset act as both trigger and handler; with an empty Start, a
        /// level using it never ends by itself.
        /// </summary>
        public override ITriggerHandler GetHandler() => this;

        public void Start() { }
    }

    private static CountryHeroesLevelConfig Config(params object[] fields)
    {
        // Star limits of 10, 20 and 30 seconds: the win theory expects 3 stars at 5 s, 2 at 15 s
        // and 0 at 35 s.
        var config = Asset<CountryHeroesLevelConfig>("Config", "_heroTimeOfArrival", new float[0], "_restrictedHeroes", new GameObject[0],
            "_restrictedBonuses", new Bonus[0], "_winConditions", new List<LevelGoal>(), "_dialogs", new List<Dialog>(),
            "_levelEndTrigger", Asset<Never>("Never"), "_threeStarsTime", 10f, "_twoStarsTime", 20f, "_oneStarTime", 30f);
        Set(config, fields);
        return config;
    }

    /// <summary>The level, its camera and, with a hero count, its selection window.</summary>
    private CountryHeroesLevel Scene(CountryHeroesLevelConfig config, int heroes = -1)
    {
        Make<Camera>().tag = "MainCamera";
        var level = Make<CountryHeroesLevel>("_levelConfig", config);
        // heroes defaults to -1, so no window is built; 0 builds a window with no heroes.
        if (heroes >= 0) Selection(heroes);
        return level;
    }

    /// <summary>
    /// Homes sit 200 units apart on the base line, and slots 300 above them; the drag test aims at
    /// these positions.
    /// </summary>
    private static Vector3 Home(int i) => new Vector3(200 * i, 0, 0);

    private static Vector3 Slot(int i) => new Vector3(200 * i, 300, 0);

    private static readonly PointerEventData Pointer = new PointerEventData();

    private static void Fire() => EventManager.Instance.DispatchEvent(new GizbornMechanismEvent(GizbornMechanismEventType.Fire, null));

    /// <summary>The selection window: n heroes with homes, slots, bonuses and buttons; marker, tooltip.</summary>
    private void Selection(int n)
    {
        var go = Build("Selection", null, typeof(HeroesSelection));
        (_selection, _window) = (go.GetComponent<HeroesSelection>(), Build("Window", go.transform));
        GameObject Ui(params System.Type[] types) => Build("Ui", _window.transform, types);
        // Hero prefabs carry a LevelObject, so spawned heroes can be found with
        // FindObjectsOfType<LevelObject>.
        _prefabs = Enumerable.Range(0, n).Select(i => EngineHost.Prefab("Hero" + i, typeof(LevelObject))).ToArray();
        var homes = _prefabs.Select(_ => Ui()).ToArray();
        _slots = _prefabs.Select(_ => Ui(typeof(SelectionSlot), typeof(TextMeshProUGUI)).GetComponent<SelectionSlot>()).ToArray();
        _heroes = _prefabs.Select(_ => Ui(typeof(HeroSlot), typeof(Image)).GetComponent<HeroSlot>()).ToArray();
        _buttons = _prefabs.Select(_ => Build("Bonus", null, typeof(BonusButton), typeof(Button)).GetComponent<BonusButton>()).ToArray();
        for (var i = 0; i < n; i++)
        {
            (homes[i].transform.localPosition, _slots[i].transform.localPosition) = (Home(i), Slot(i));
            Set(_slots[i], "_time", _slots[i].GetComponent<TextMeshProUGUI>());
            Set(_heroes[i], "_heroesSelection", _selection);
            // A bonus lasts 2 s and cools down for 15 s; the bonus test times its clicks against
            // these values.
            Set(_buttons[i], "_bonusTime", 2f, "_cooldownTime", 15f);
        }
        // Each hero gets two Tuck bonuses. Only the second carries the t{i} and d{i} keys that the
        // tooltip test localizes for hero 2.
        _container = Make<BonusesContainer>("_heroes", _prefabs.Select((hero, i) => new BonusesContainer.HeroBonuses { Hero = hero, Button = _buttons[i],
            Upgrade = Asset<Resource>("Up" + i), Bonuses = new BonusList { bonuses = new List<Bonus> { Asset<Bonus>("Tuck"), Asset<Bonus>("Tuck", "titleKey", $"t{i}", "descriptionKey", $"d{i}") } } }).ToArray());
        (_title, _arrows, _ok) = (Ui(typeof(TextMeshProUGUI)), new[] { Ui(), Ui() }, Ui(typeof(Button)).GetComponent<Button>());
        // Only the first tutorial arrow starts active; the tutorial test expects the second one to
        // take over.
        _arrows[0].SetActive(true);
        var start = Make<SpriteRenderer>();
        (start.tag, start.transform.position) = ("HeroesStart", new Vector3(-8, -3, 0));
        var tip = Build("Tooltip", null, typeof(Tooltip), typeof(TextMeshProUGUI));
        Set(tip.GetComponent<Tooltip>(), "_text", tip.GetComponent<TextMeshProUGUI>());
        tip.SetActive(true);
        // The same images serve as the skill images and the disabled skill images.
        var images = _heroes.Select(h => h.GetComponent<Image>()).ToArray();
        Set(_selection, "_window", _window, "_bonusesContainer", _container, "_heroesPrefabs", _prefabs, "_maximizeButton", Ui(),
            "_skillSprites", _sprites, "_skillDisabledSprites", _sprites, "_skillImages", images, "_skillDisabledImages", images,
            "_slots", _slots, "_allHeroes", homes, "_activeHeroes", _heroes.Select(h => h.gameObject).ToArray(), "_okButton", _ok,
            "_tutorialTitle", _title, "_resizeButton", Ui(), "_tutorialOKButton", Ui(), "_tutorialArrows", _arrows);
        // Activated last, once every reference is set.
        go.SetActive(true);
    }

    private void Click(params int[] heroes)
    {
        foreach (var i in heroes) _heroes[i].OnPointerClick(Pointer);
    }

    [Theory]
    [InlineData(5, 0, 3)]
    [InlineData(15, 0, 2)]
    [InlineData(35, 0, 0)]
    [InlineData(25, 3, 3)]
    public void EndTriggerOpensWinMenuAndSavesBestStars(float seconds, int before, int stars)
    {
        // With before at 0 the saved result counts as incomplete.
        Profile.SetLevelResult("Level6", new LevelResult { Complete = before > 0, StarsCount = before });
        // The end trigger waits for a Gizborn Fire event; 0 heroes gives an empty selection
        // window.
        var level = Scene(Config("_levelEndTrigger", Asset<GizbornMechanismTrigger>("End")), 0);
        var panel = Build("Panel");
        Make<WinMenu>("_window", panel);
        Run(seconds);
        // After the wait the level has started, with the selection window and the win panel both
        // closed.
        Assert.True(level.Started && !_window.activeSelf && !panel.activeSelf);
        Fire();
        Assert.True(panel.activeSelf);
        var result = Profile.GetLevelResult("Level6");
        // 25 s earns one star by time, but a saved 3 stays, so only a better result replaces the
        // old one.
        Assert.Equal((true, stars), (result.Complete, result.StarsCount));
    }

    [Theory]
    [InlineData(1920, 1080, 5.4f)]
    [InlineData(1024, 768, 6.4f)]
    [InlineData(1500, 1000, 5f)]
    public void CameraZoomFollowsScreenAspect(int width, int height, float size)
    {
        // Wide, 4:3 and 3:2 screens each map to the orthographic size given in their row.
        Screen.SetResolution(width, height, false);
        Scene(Config());
        Assert.Equal(size, Camera.main.orthographicSize);
    }

    [Fact]
    public void CheatKeyAddsCheatResourcesInEditor()
    {
        // The cheat is exercised on the editor path, so isEditor is set first.
        Application.isEditor = true;
        var level = Scene(Config());
        // Releasing the key and advancing a frame is expected to add 100 Food.
        EngineHost.ReleaseKey(CountryHeroesLevel.CheatKey);
        EngineHost.Frame();
        Assert.Equal(100, level.GetResourceCount(Asset<Resource>("Food")));
    }

    [Fact]
    public void FireworksAfterWinWaitForOpenDialogToClose()
    {
        var (gold, clip) = (Asset<Resource>("Gold"), new AudioClip());
        // Now is both the win condition (1 Gold) and a dialog; Later needs 5 Gold and does not
        // open here.
        var now = Asset<Dialog>("Now", "_resource", gold, "_count", 1);
        var level = Scene(Config("_winConditions", new List<LevelGoal> { now }, "_dialogs", new List<Dialog> { Asset<Dialog>("Later", "_resource", gold, "_count", 5), now }));
        var panel = Build("Dialog", null, typeof(TextMeshProUGUI));
        var dialogs = Make<DialogsUI>("_panel", panel, "_text", panel.GetComponent<TextMeshProUGUI>());
        var fireworks = Build("Fireworks", null, typeof(Fireworks));
        var firework = Build("Firework", fireworks.transform);
        Set(fireworks.GetComponent<Fireworks>(), "_fireworksSound", new AudioData { clip = clip }, "_dialogs", dialogs);
        fireworks.SetActive(true);
        // One gold meets the win condition and opens the Now dialog.
        level.ModifyResourceCount(new ResourceValue { Resource = gold, Count = 1 });
        Run(1);
        // While the dialog is open no firework shows and no sound plays.
        Assert.True(panel.activeSelf && !firework.activeSelf);
        Assert.Empty(AudioManager.Instance.GetComponentsInChildren<AudioSource>());
        dialogs.Close();
        Run(1);
        // After the close, the fireworks start within a second with a single source playing their
        // clip.
        Assert.True(firework.activeSelf && AudioManager.Instance.GetComponentsInChildren<AudioSource>().Single().clip == clip);
    }

    [Fact]
    public void ChosenHeroesArriveAtSlotTimesWithTheirBonuses()
    {
        // Two arrival times, 0 and 2 s, and three heroes to choose from.
        var level = Scene(Config("_heroTimeOfArrival", new[] { 0f, 2f }), 3);
        EngineHost.Frames(2);
        // The window is expected to stay closed for two frames and open on the third.
        Assert.False(_window.activeSelf);
        EngineHost.Frame();
        Assert.True(_window.activeSelf);
        // Picking hero 2 then hero 0 fills the two slots in that order, enabling OK.
        Click(2, 0);
        Assert.True(_ok.interactable);
        _selection.SelectHeroes();
        Run(1);
        Assert.True(level.Started && !_window.activeSelf);
        // One second in, only the first chosen hero, Hero2, has arrived; the second comes at the
        // 2-second mark.
        Assert.Single(GameObject.FindObjectsOfType<LevelObject>());
        Run(1.1f);
        var heroes = GameObject.FindObjectsOfType<LevelObject>();
        // Spawn order follows slot order, not prefab order.
        Assert.Equal(new[] { "Hero2(Clone)", "Hero0(Clone)" }, heroes.Select(h => h.name));
        Assert.All(heroes, h => Assert.Equal(("RunToBase", new Vector3(-8, -3, 0)), (h.CurrentStateName, h.transform.position)));
        // Bonus buttons are shown only for the chosen heroes, 0 and 2.
        Assert.Equal(new[] { true, false, true }, _buttons.Select(b => b.gameObject.activeSelf));
        Assert.Equal(0, EngineHost.Exceptions);
    }

    [Fact]
    public void SelectionOpensOnStartTriggerWithoutRestrictedHeroesAndSpareSlotsAtBonusLevel()
    {
        Localize("t2;Rope", "d2;Ties the guards");
        // With a start trigger the window waits for Fire instead of opening on its own.
        var config = Config("_heroTimeOfArrival", new[] { 0f, 75f }, "_levelStartTrigger", Asset<GizbornMechanismTrigger>("Start"));
        Scene(config, 3);
        // Hero 1 is restricted after the scene is built but before Fire opens the window, and is
        // expected to be hidden.
        Set(config, "_restrictedHeroes", new[] { _prefabs[1] });
        // Upgrade level 1 for hero 2 selects the second skill sprite for it.
        Profile.SavePersistentResourceCount("Up2", 1);
        Run(1);
        Assert.False(_window.activeSelf);
        Fire();
        Assert.True(_window.activeSelf);
        Assert.Equal(new[] { true, false, true }, _heroes.Select(h => h.gameObject.activeSelf));
        // Two arrival times give two slots, so the third slot is hidden.
        Assert.Equal(new[] { true, true, false }, _slots.Select(s => s.gameObject.activeSelf));
        Assert.Equal(new[] { _sprites[0], _sprites[0], _sprites[1] }, _heroes.Select(h => h.GetComponent<Image>().sprite));
        _heroes[2].OnPointerEnter(Pointer);
        var tip = Tooltip.Instance;
        // Hovering hero 2 shows the bold localized title above the description, from the keys only
        // its second Tuck bonus carries.
        Assert.Equal((true, "<b>Rope</b>\nTies the guards"), (tip.gameObject.activeSelf, tip.GetComponent<TextMeshProUGUI>().text));
    }

    [Fact]
    public void ClickOrDropPutsHeroInSlotOrSendsItHome()
    {
        Scene(Config("_heroTimeOfArrival", new[] { 0f, 0f }), 3);
        EngineHost.Frames(3);
        // Clicks on 0 and 1 fill both slots, 2 finds no free slot, and 0 again goes home, leaving
        // one slot filled, so OK is off.
        Click(0, 1, 2, 0);
        Assert.False(_ok.interactable);
        // Hero 2 now takes the freed first slot.
        Click(2);
        Run(0.3f);
        Assert.Equal(new[] { Home(0), Slot(1), Slot(0) }, _heroes.Select(h => h.transform.localPosition));
        Assert.True(_ok.interactable);
        // Hero 0, dropped at (260, 240), closest to Slot(1), takes it and sends hero 1 home; hero
        // 2, dropped away from any slot, returns home.
        foreach (var (hero, by) in new[] { (0, new Vector3(260, 240, 0)), (2, new Vector3(350, 0, 0)) })
        {
            _heroes[hero].OnBeginDrag(Pointer);
            _heroes[hero].OnDrag(new PointerEventData { position = by });
            _heroes[hero].OnEndDrag(Pointer);
        }
        Run(0.3f);
        Assert.Equal(new[] { Slot(1), Home(1), Home(2) }, _heroes.Select(h => h.transform.localPosition));
        Assert.False(_ok.interactable);
    }

    [Fact]
    public void Level6TutorialStepsFollowSelection()
    {
        Localize("lvl6_t1;one", "lvl6_t2;two", "lvl6_t3;three");
        // _levelNum 6 selects the lvl6 tutorial keys.
        Scene(Config("_heroTimeOfArrival", new[] { 0f }, "_levelNum", "6"), 1);
        EngineHost.Frames(3);
        var text = _title.GetComponent<TextMeshProUGUI>();
        Assert.Equal((true, "one"), (_title.activeSelf, text.text));
        Click(0);
        Assert.Equal("two", text.text);
        _selection.NextTutorStep();
        // The third step moves the highlight from the first arrow to the second.
        Assert.Equal(("three", false, true), (text.text, _arrows[0].activeSelf, _arrows[1].activeSelf));
    }

    [Fact]
    public void BonusReleasesAfterItsTimeAndThankfulVillagerCutsCooldown()
    {
        Scene(Config(), 1);
        var (events, button) = (new List<BonusEventType>(), _buttons[0]);
        EventManager.Instance.AddEventListener<BonusEvent>(e => events.Add(e.EventSubtype));
        _container.ShowBonus(_prefabs[0]);
        button.OnClick();
        // A second click while the bonus runs adds no event.
        button.OnClick();
        Run(1.9f);
        // At 1.9 s only Requested is logged; by 2.1 s Released has followed, and a click during
        // the cooldown logs nothing.
        Assert.Single(events);
        Run(0.2f);
        button.OnClick();
        Assert.Equal(new[] { BonusEventType.Requested, BonusEventType.Released }, events);
        var villager = Make<LevelObject>();
        villager.gameObject.AddComponent<Villager>();
        // A villager reaching Thanks shortens the 15-second cooldown: the button is still off 4.6
        // s after release but answers 0.6 s later.
        villager.CurrentStateName = "Thanks";
        Object.Destroy(villager.gameObject);
        Run(4.5f);
        Assert.False(button.GetComponent<Button>().interactable);
        Run(0.6f);
        button.OnClick();
        Assert.Equal(BonusEventType.Requested, events[2]);
    }

    [Theory]
    [InlineData("TuckBonus", "On(Clone),Off(Clone)")]
    [InlineData("SpeedBonus", "")]
    public void TuckBonusParticlesSpawnOnceThenReactivate(string name, string spawned)
    {
        // TuckBonus is expected to spawn the On and Off prefabs, SpeedBonus nothing.
        var (on, off, bonus) = (EngineHost.Prefab("On"), EngineHost.Prefab("Off"), Asset<Bonus>(name));
        on.tag = off.tag = "Particles";
        Make<GeneratorsBonusParticles>("enableParticlesPrefab", on, "disableParticlesPrefab", off);
        GameObject[] Use()
        {
            foreach (var type in new[] { BonusEventType.Requested, BonusEventType.Released }) EventManager.Instance.DispatchEvent(new BonusEvent(type, bonus));
            return GameObject.FindGameObjectsWithTag("Particles");
        }
        var particles = Use();
        Assert.Equal(spawned, string.Join(",", particles.Select(p => p.name)));
        // Deactivated particles are found again after a second use, so the same objects are
        // reactivated rather than spawned anew.
        foreach (var p in particles) p.SetActive(false);
        Assert.Equal(particles, Use());
    }
}
