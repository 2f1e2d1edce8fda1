/*
 * Spends a persistent currency on levels of one upgrade, at three units per level. Start derives
 * the spendable amount from the saved total minus what the current levels already cost. Upgrade
 * raises the level and saves only the level, so the next Start derives the balance again. Hovering
 * shows a tooltip with the currency's localized name and the upgrade sprite.
 */
using Belmera.Game.Resources;
using Belmera.Utils.Singleton;
using UnityEngine;
using UnityEngine.EventSystems;
using Profile;
using Belmera.Common.Localization;
using Belmera.Common.Profiles;

public class UpgradeBonusButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private string currencyString;
    [SerializeField] private Resource upgrade;

    private int price = 3;

    private int currency;
    private int bonusState;

    private void Start()
    {
        currency = ProfileManager.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().GetPersistentResourcesCount(currencyString);
        bonusState = (int)ProfileManager.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().GetPersistentResourceCount(upgrade.name);
        // With 10 saved and level 2 the spendable amount is 10 - 6 = 4; one Upgrade leaves 1, and
        // further calls do nothing.
        currency -= bonusState * price;
    }

    public void Upgrade()
    {
        if (currency >= price)
        {
            bonusState += 1;
            currency -= price;
            ProfileManager.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().SavePersistentResourceCount(upgrade.name, bonusState);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        var text = LocalizationManager.Instance.GetString(currencyString);
        // The level goes to the tooltip only when the saved total is above zero.
        if (ProfileManager.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().GetPersistentResourcesCount(currencyString) > 0)
        {
            HiddenObjectTooltip.Instance.Show(transform.position, text, upgrade.Sprite, bonusState);
        }
        else
        {
            HiddenObjectTooltip.Instance.Show(transform.position, text, upgrade.Sprite);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        HiddenObjectTooltip.Instance.Hide();
    }

}
