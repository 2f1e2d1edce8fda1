/*
 * A collectible driven by the LevelObject on the same object. Start picks the entry in
 * metaResources whose name, with resourceName removed, parses to the current level number, and
 * destroys the object if the level already holds that resource. While enabled, the object listens
 * for LevelObjectEvents. When its own LevelObject raises one while in the state named
 * "AddResource", it adds one of the chosen resource to the level and destroys itself.
 */
using System;
using System.Collections.Generic;
using Belmera.Common.Events;
using Belmera.Game.LevelObject;
using Belmera.Game.Resources;
using Belmera.Utils.Singleton;
using UnityEngine;

public class MetaObject : MonoBehaviour
{
    [SerializeField] private string resourceName;
    private Resource objectResource;
    [SerializeField] private List<Resource> metaResources;
    private LevelObject levelObject;
    private int levelNum;

    private void OnEnable()
    {
        // The LevelObject is fetched before subscribing, so the Target comparison has something to
        // match.
        levelObject = GetComponent<LevelObject>();
        SceneSingleton<EventManager>.Instance.AddEventListener<LevelObjectEvent>(OnLevelObjectEvent);
    }

    private void OnLevelObjectEvent(LevelObjectEvent obj)
    {
        // Events from other level objects, or from other states, are ignored.
        if (obj.Target == levelObject && levelObject.CurrentStateName== "AddResource")
        {
            var resourceValue = new ResourceValue();
            resourceValue.Resource = objectResource;
            resourceValue.Count = 1;
            SceneSingleton<Belmera.Game.Level.Level>.Instance.ModifyResourceCount(resourceValue);
            Destroy(gameObject);

        }
    }

    void Start()
    {
        var levelConfig = SceneSingleton<Belmera.Game.Level.Level>.Instance.LevelConfig as Level.CountryHeroesLevelConfig;
        levelNum = int.Parse(levelConfig.LevelNum);
        int resourceLevel = 0;
        foreach (Resource resource in metaResources)
        {
            // Every entry's name must parse once resourceName is removed; for example,
            // resourceName followed by "7" matches level 7.
            resourceLevel = int.Parse(resource.name.Replace(resourceName, string.Empty));
            if(levelNum==resourceLevel)
            {
                objectResource= resource;
                break;
            }
        }

        if (objectResource!=null)
        {
            if (SceneSingleton<Belmera.Game.Level.Level>.Instance.GetResourceCount(objectResource) > 0) {
                Destroy(gameObject);
            }

        }
    }

    private void OnDisable()
    {
        SceneSingleton<EventManager>.Instance?.RemoveEventListener<LevelObjectEvent>(OnLevelObjectEvent);
    }
}
