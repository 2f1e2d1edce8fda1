/*
 * Tests the world-map level buttons and the persistent item collection on a level: LevelButton
 * unlock rules and star sprites, HiddenObject and MetaObject collection, and the upgrade button's
 * spending and tooltip. Save writes a level result and re-applies the active profile.
 * LevelTwoButton configures a Level_2 button with one sprite per star count before activating it.
 * LevelThree builds a level-3 scene whose indicator counts the Helmet items, and Collectible
 * places a configured item at (1, 2) and runs a frame so items already owned can be removed at
 * start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belmera.Common.Events;
using Belmera.Common.Profiles;
using Belmera.Game.LevelObject;
using Belmera.Game.Resources;
using Level;
using Map;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MapTests : GameTest
{
    /// <summary>
    /// Named sprites, so a failed sprite comparison shows which one was found.
    /// </summary>
    private readonly Sprite[] _sprites = Enumerable.Range(0, 4).Select(i => new Sprite { name = "Sprite" + i }).ToArray();
    private readonly Sprite[] _frames = Enumerable.Range(0, 4).Select(i => new Sprite { name = "Frame" + i }).ToArray();

    private LevelButton LevelTwoButton(string after)
    {
        var go = Build("Level_2", null, typeof(Button), typeof(Image), typeof(LevelButton));
        Set(go.GetComponent<LevelButton>(), "_activeAfterLevel", after, "_levelScene", "Level_2", "_stars0Sprite", _sprites[0],
            "_stars1Sprite", _sprites[1], "_stars2Sprite", _sprites[2], "_stars3Sprite", _sprites[3]);
        go.SetActive(true);
        return go.GetComponent<LevelButton>();
    }

    private static void Save(string scene, bool complete, int stars)
    {
        Profile.SetLevelResult(scene, new LevelResult { Complete = complete, StarsCount = stars });
        // Re-applying the active profile after each write; the map test still resets the scene and
        // rebuilds the button before reading the new results.
        ProfileManager.Instance.SetActiveProfile<Profile.CountryHeroesPlayerProfile>(Profile.PlayerName);
    }

    [Fact]
    public void MapButtonOpensAfterItsWonPrerequisiteWithTheSavedStars()
    {
        // While Level_1 is not won, Level_2 stays locked.
        Assert.False(LevelTwoButton("Level_1").Button.interactable);
        Save("Level_1", true, 3);
        Save("Level_2", true, 2);
        // After a reset to Map the rebuilt button reads the saved results: it is unlocked and
        // shows the two-star sprite.
        EngineHost.Reset("Map");
        var button = LevelTwoButton("Level_1");
        Assert.True(button.Button.interactable);
        Assert.Same(_sprites[2], button.GetComponent<Image>().sprite);
        // Loading is expected to make Level_2 the active scene within five frames.
        button.LoadLevel();
        EngineHost.Frames(5);
        Assert.Equal("Level_2", SceneManager.GetActiveScene().name);
    }

    [Theory]
    [InlineData(true, 0, 0)]
    [InlineData(true, 1, 1)]
    [InlineData(true, 3, 3)]
    [InlineData(true, 5, 3)]
    [InlineData(false, 3, -1)]
    public void ACompletedLevelShowsTheSpriteForItsStars(bool complete, int stars, int sprite)
    {
        Save("Level_2", complete, stars);
        // Five stars show the three-star sprite, and an incomplete level shows no sprite at all.
        Assert.Equal(sprite < 0 ? null : _sprites[sprite], LevelTwoButton("Level_1").GetComponent<Image>().sprite);
    }

    [Theory]
    [InlineData("")]
    [InlineData("Level_2")]
    public void AButtonWithoutAPrerequisiteOrAfterItselfIsInteractableAtOnce(string after)
    {
        // An empty prerequisite, or the button's own scene, unlocks it at once.
        Assert.True(LevelTwoButton(after).Button.interactable);
    }

    [Fact]
    public void ADisabledButtonSkipsTheUnlockAndRefreshesWhenEnabled()
    {
        var button = LevelTwoButton("Level_1");
        button.gameObject.SetActive(false);
        Save("Level_1", true, 1);
        EventManager.Instance.DispatchEvent(new LevelUnlockEvent("Level_1"));
        // The inactive button ignores the unlock event but re-reads the profile when it is enabled
        // again.
        Assert.False(button.Button.interactable);
        button.gameObject.SetActive(true);
        Assert.True(button.Button.interactable);
    }

    /// <summary>
    /// Builds the persistent resources name1, name3 and name48.
    /// </summary>
    private static List<Resource> Items(string name) =>
        new[] { 1, 3, 48 }.Select(n => Asset<Resource>(name + n, "_persistent", true)).ToList();

    /// <summary>Level 3 with its camera and an indicator counting the Helmet items.</summary>
    private static Text LevelThree()
    {
        var camera = Build("Camera", null, typeof(Camera));
        camera.tag = "MainCamera";
        camera.SetActive(true);
        Make<CountryHeroesLevel>("_levelConfig", Asset<CountryHeroesLevelConfig>("Config", "_levelNum", "3",
            "_levelEndTrigger", Asset<GizbornMechanismTrigger>("End"), "_winConditions", new List<Belmera.Game.Level.LevelGoal>()));
        var indicator = Build("Indicator", null, typeof(Text), typeof(MetaResourceIndicator));
        Set(indicator.GetComponent<MetaResourceIndicator>(), "resources", Items("Helmet"));
        indicator.SetActive(true);
        return indicator.GetComponent<Text>();
    }

    private GameObject Collectible(Type type, string name)
    {
        // A HiddenObject is built alone; a MetaObject gets a LevelObject beside it so that a state
        // change can drive it.
        var go = Build(name, null, type == typeof(HiddenObject) ? new[] { type } : new[] { typeof(LevelObject), type });
        Set(go.GetComponent(type), "resourceName", name, "metaResources", Items(name));
        if (type == typeof(HiddenObject))
            Set(go.GetComponent(type), "particles", EngineHost.Prefab("Sparks", typeof(SpriteRenderer)), "currencyString", name,
                "upgrade", Asset<Resource>("KnightUpgrade", "_persistent", true, "_sprite", _sprites));
        go.transform.position = new Vector3(1, 2);
        go.SetActive(true);
        // One frame lets the object check whether its item is already owned; a removed object then
        // compares equal to null.
        EngineHost.Frame();
        return go;
    }

    [Fact]
    public void ClickingTheLevelsHiddenObjectCollectsItRaisesTheBonusAndRecountsTheIndicator()
    {
        Profile.SavePersistentResourceCount("Helmet1", 2);
        var indicator = LevelThree();
        var hidden = Collectible(typeof(HiddenObject), "Helmet");
        // The indicator shows 1 although Helmet1 holds 2, so it counts the items owned rather than
        // their amounts.
        Assert.Equal("1", indicator.text);
        hidden.SendMessage("OnMouseDown");
        EngineHost.Frame();
        // Clicking grants the level's Helmet3 and raises KnightUpgrade from 0 to 1.
        Assert.Equal((1, 1), (Profile.GetPersistentResourceCount("Helmet3"), Profile.GetPersistentResourceCount("KnightUpgrade")));
        Assert.Equal("2", indicator.text);
        // The sparks spawn at the object's position before the object goes away.
        Assert.Equal(new Vector3(1, 2), UnityEngine.Object.FindObjectOfType<SpriteRenderer>().transform.position);
        Assert.True(hidden == null);
        Assert.Equal(0, EngineHost.Exceptions);
    }

    [Theory]
    [InlineData(6, 2)]
    [InlineData(4, 1)]
    public void TheBonusRisesWhenThreeItemsRemainAboveItsLevel(int held, int bonus)
    {
        Profile.SavePersistentResourceCount("Helmet1", held);
        Profile.SavePersistentResourceCount("KnightUpgrade", 1);
        LevelThree();
        Collectible(typeof(HiddenObject), "Helmet").SendMessage("OnMouseDown");
        // With upgrade level 1, collecting raises it to 2 when 6 Helmet1 are held and leaves it at
        // 1 with 4.
        Assert.Equal(bonus, Profile.GetPersistentResourceCount("KnightUpgrade"));
    }

    [Theory]
    [InlineData(typeof(HiddenObject), "Helmet", "Helmet3")]
    [InlineData(typeof(HiddenObject), "Shield", "Shield48")]
    [InlineData(typeof(MetaObject), "Scroll", "Scroll3")]
    public void AnItemCollectedBeforeIsRemovedAtStart(Type type, string name, string item)
    {
        Profile.SavePersistentResourceCount(item, 1);
        LevelThree();
        // A saved count of 1 removes the object on its first frame.
        Assert.True(Collectible(type, name) == null);
    }

    [Fact]
    public void AMetaObjectGrantsTheLevelsItemInTheAddResourceState()
    {
        LevelThree();
        var meta = Collectible(typeof(MetaObject), "Scroll");
        // AddResource on the meta object's own LevelObject grants Scroll3 and removes the object.
        meta.GetComponent<LevelObject>().CurrentStateName = "AddResource";
        EngineHost.Frame();
        Assert.Equal(1, Profile.GetPersistentResourceCount("Scroll3"));
        Assert.True(meta == null);
    }

    [Fact]
    public void AMetaObjectIgnoresOtherObjectsAndOtherStates()
    {
        LevelThree();
        var meta = Collectible(typeof(MetaObject), "Scroll");
        // AddResource on another object, and a different state on its own object, leave the count
        // at 0 and the object in place.
        Make<LevelObject>().CurrentStateName = "AddResource";
        meta.GetComponent<LevelObject>().CurrentStateName = "Idle";
        EngineHost.Frame();
        Assert.Equal(0, Profile.GetPersistentResourceCount("Scroll3"));
        Assert.True(meta != null);
    }

    [Fact]
    public void TheUpgradeButtonSpendsThreeOfTheItemsLeftAboveTheLevel()
    {
        Profile.SavePersistentResourceCount("Helmet1", 4);
        Profile.SavePersistentResourceCount("Helmet3", 3);
        Profile.SavePersistentResourceCount("KnightUpgrade", 1);
        var button = Make<UpgradeBonusButton>("currencyString", "Helmet", "upgrade", Asset<Resource>("KnightUpgrade", "_persistent", true));
        EngineHost.Frame();
        button.Upgrade();
        button.Upgrade();
        EngineHost.Reset("Map");
        // With 4 Helmet1, 3 Helmet3 and level 1, two Upgrade calls raise the level once, to 2,
        // read back after a reset to Map.
        Assert.Equal(2, Profile.GetPersistentResourceCount("KnightUpgrade"));
    }

    private (HiddenObjectTooltip, TextMeshProUGUI[], Image[]) MakeTooltip()
    {
        var go = Build("Tooltip", null, typeof(HiddenObjectTooltip));
        var texts = new[] { "Title", "Description", "Level" }.Select(n => Child<TextMeshProUGUI>(go, n)).ToArray();
        var images = new[] { "Item", "Bonus", "Head", "Frame" }.Select(n => Child<Image>(go, n)).ToArray();
        Set(go.GetComponent<HiddenObjectTooltip>(), "frames", _frames, "title", texts[0], "description", texts[1], "bonusLevel", texts[2],
            "itemIcon", images[0], "bonusIcon", images[1], "headIcon", images[2], "frameIcon", images[3]);
        go.SetActive(true);
        return (go.GetComponent<HiddenObjectTooltip>(), texts, images);
    }

    private static T Child<T>(GameObject parent, string name) where T : Component
    {
        var child = Build(name, parent.transform, typeof(T));
        child.SetActive(true);
        return child.GetComponent<T>();
    }

    private UpgradeBonusButton UpgradeButton(string currency)
    {
        // Placed at (1, 2) and hovered after one frame, so the tooltip is expected at that
        // position.
        var button = Make<UpgradeBonusButton>("currencyString", currency, "upgrade", Asset<Resource>("KnightUpgrade", "_persistent", true, "_sprite", _sprites));
        button.transform.position = new Vector3(1, 2);
        EngineHost.Frame();
        button.OnPointerEnter(null);
        return button;
    }

    [Fact]
    public void AnUpgradeButtonWithFoundItemsShowsTheTooltipWithItsLevelWhileThePointerIsOverIt()
    {
        Localize("UI_current_level;Current level", "Helmet;Knight's helmet");
        Profile.SavePersistentResourceCount("Helmet1", 1);
        Profile.SavePersistentResourceCount("KnightUpgrade", 2);
        var (tooltip, texts, images) = MakeTooltip();
        Assert.False(tooltip.gameObject.activeSelf);
        var button = UpgradeButton("Helmet");
        Assert.Equal((true, new Vector3(1, 2)), (tooltip.gameObject.activeSelf, tooltip.transform.position));
        // Level 2 with one item found shows the localized name, a fixed description and "Current
        // level 2/3".
        Assert.Equal(new[] { "Knight's helmet", "Collect the items to upgrade the bonus", "Current level 2/3" }, texts.Select(t => t.text));
        // Item, bonus and head use the upgrade's sprites 0 to 2 in order, and the frame uses
        // _frames[2] for level 2.
        Assert.Equal(new[] { _sprites[0], _sprites[1], _sprites[2], _frames[2] }, images.Select(i => i.sprite));
        button.OnPointerExit(null);
        Assert.False(tooltip.gameObject.activeSelf);
    }

    [Fact]
    public void AnUpgradeButtonWithNoItemFoundShowsOnlyTheHeadAndTheNoneText()
    {
        Localize("Shield;Knight's shield");
        var (_, texts, images) = MakeTooltip();
        UpgradeButton("Shield");
        Assert.Equal(new[] { "Knight's shield", "Not found yet", "" }, texts.Select(t => t.text));
        // With nothing found only the head image stays active, using sprite 1, and the level text
        // is empty.
        Assert.Equal(new[] { false, false, true, false }, images.Select(i => i.gameObject.activeSelf));
        Assert.Same(_sprites[1], images[2].sprite);
    }
}
