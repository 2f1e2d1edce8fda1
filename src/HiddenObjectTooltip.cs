/*
 * A scene-wide tooltip panel that shows a hidden item's title and icons at a given position. Init
 * hides it and sets the default localized description. The overload that takes a level shows the
 * item, bonus and head icons, picks a frame by that level and prints the level out of 3. The
 * overload without a level hides the item, bonus and frame icons and uses the alternate
 * description.
 */
using Belmera.Common.Localization;
using Belmera.Game.LevelObject;
using Belmera.Utils.Singleton;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HiddenObjectTooltip : SceneSingleton<HiddenObjectTooltip>
{
    [SerializeField] private Sprite[] frames;
    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private TextMeshProUGUI description;
    [SerializeField] private TextMeshProUGUI bonusLevel;
    [SerializeField] private Image itemIcon;
    [SerializeField] private Image bonusIcon;
    [SerializeField] private Image headIcon;
    [SerializeField] private Image frameIcon;
    protected override void Init() {
        gameObject.SetActive(false);
        description.SetText(LocalizationManager.Instance.GetString("UI_meta_description"));
    }

    public  void Show(Vector3 position, string text, Sprite[]icons, int lvl)
    {
        title.SetText(text);
        transform.position = position;
        itemIcon.gameObject.SetActive(true);
        frameIcon.gameObject.SetActive(true);
        bonusIcon.gameObject.SetActive(true);

        // Resets the description, because the other overload replaces it.
        description.SetText(LocalizationManager.Instance.GetString("UI_meta_description"));

        // icons needs at least three entries here. frames must be longer than lvl; for example,
        // lvl 2 uses frames[2] and prints "2/3".
        itemIcon.sprite = icons[0];
        bonusIcon.sprite = icons[1];
        headIcon.sprite = icons[2];
        frameIcon.sprite = frames[lvl];
        bonusLevel.SetText(LocalizationManager.Instance.GetString("UI_current_level") + " " + lvl +"/3");
        gameObject.SetActive(true);
    }
    
    public  void Show(Vector3 position, string text, Sprite[]icons)
    {
        title.SetText(text);
        transform.position = position;
        itemIcon.gameObject.SetActive(false);
        // Here the head icon is taken from icons[1], so two entries are enough.
        headIcon.sprite = icons[1];
        frameIcon.gameObject.SetActive(false);
        bonusIcon.gameObject.SetActive(false);
        description.SetText(LocalizationManager.Instance.GetString("UI_meta_description_none"));
        bonusLevel.SetText("");
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
