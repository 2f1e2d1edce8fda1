/*
 * A clickable collectible tied to the current level. Start picks the entry in metaResources whose
 * name, with resourceName removed, parses to the level number. For "Shield" the level number is
 * shifted by 45 first. The object destroys itself if the level already holds that resource. A
 * click adds one of the resource to the level, runs Upgrade, spawns particles and destroys the
 * object. Upgrade raises the static HiddenObjectFoundHandler and may buy one more upgrade level
 * from the profile's currency.
 */
using System;
using System.Collections.Generic;
using Level;
using Profile;
using Belmera.Game.Level;
using Belmera.Game.Resources;
using Belmera.Utils.Singleton;
using UnityEngine;

public class HiddenObject : MonoBehaviour
{
    [SerializeField] private string resourceName;
    private Resource objectResource;
    [SerializeField] private List<Resource> metaResources;
    private int levelNum;

    public static Action <Sprite, int> HiddenObjectFoundHandler;
    
    
    [SerializeField] GameObject particles;
    /// <summary>
    /// Cost of one upgrade level.
    /// </summary>
    private int price = 3;

    [SerializeField] private String currencyString;
    private int currency;
    [SerializeField] private Resource upgrade;
    private int bonusState;
    
    private  void OnMouseDown()
    {
        var resourceValue = new ResourceValue();
        resourceValue.Resource = objectResource;
        resourceValue.Count = 1;
        SceneSingleton<Belmera.Game.Level.Level>.Instance.ModifyResourceCount(resourceValue);
        Upgrade();
        Instantiate(particles, transform.position, Quaternion.identity);
        Destroy(gameObject); 
    }

    private void Start()
    {
        var levelConfig = SceneSingleton<Belmera.Game.Level.Level>.Instance.LevelConfig as CountryHeroesLevelConfig;
        // Needs a CountryHeroesLevelConfig whose LevelNum is numeric; otherwise this line throws.
        levelNum = int.Parse(levelConfig.LevelNum);
        if (resourceName == "Shield")
        {
            levelNum += 45;
        }

        int resourceLevel = 0;
        foreach (Resource resource in metaResources)
        {
            // Every entry's name must parse once resourceName is removed. For example, with
            // resourceName "Shield" on level 2, a name of "Shield" followed by "47" gives 47,
            // which matches 2 + 45.
            resourceLevel = int.Parse(resource.name.Replace(resourceName, string.Empty));
            if(levelNum==resourceLevel)
            {
                objectResource= resource;
                break;
            }
        }

        // If no entry matches, objectResource stays null and the object stays in the scene.
        if (objectResource!=null)
        {
            if (SceneSingleton<Belmera.Game.Level.Level>.Instance.GetResourceCount(objectResource) > 0) {
                Destroy(gameObject);
            }
        }
        
    }

    public  void Upgrade()
    {
        currency = SceneSingleton<Belmera.Common.Profiles.ProfileManager>.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().GetPersistentResourcesCount(currencyString);
        // The enabled MetaResourceIndicator is subscribed and recounts, this item included.
        HiddenObjectFoundHandler(upgrade.Sprite[0], currency);
        bonusState = (int)SceneSingleton<Belmera.Common.Profiles.ProfileManager>.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().GetPersistentResourceCount(upgrade.name);
        // Upgrade levels already owned are paid for first. For example, currency 10 at level 2
        // leaves 4, which buys level 3. Currency 5 leaves -1, so nothing is saved.
        currency -= bonusState*price;
        if (currency >= price)
        {
            bonusState ++;
            currency -= price;
            SceneSingleton<Belmera.Common.Profiles.ProfileManager>.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().SavePersistentResourceCount(upgrade.name, bonusState);


        }
    }
}
