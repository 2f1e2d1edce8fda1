/*
 * A UI Text that shows how many of the listed resources have a positive persistent count in the
 * active profile. It recounts when enabled and whenever HiddenObject.HiddenObjectFoundHandler
 * fires. It subscribes in OnEnable and unsubscribes in OnDisable.
 */
using System.Collections.Generic;
using Belmera.Game.Resources;
using Belmera.Utils.Singleton;
using UnityEngine;
using UnityEngine.UI;
using Profile;

public class MetaResourceIndicator : MonoBehaviour
{
    [SerializeField] private List<Resource> resources;
    private Text text;
    void OnEnable()
    {
        text = this.GetComponent<Text>();
        HiddenObject.HiddenObjectFoundHandler += OnHiddenObjectFound;
        UpdateResource();
    }

    private void OnHiddenObjectFound(Sprite icon, int currency)
    {
        UpdateResource();
    }

    public void UpdateResource()
    {
        // Counts resources rather than adding up amounts. For example, counts of 0, 2 and 5
        // display "2".
        int count = 0;
        foreach (Resource resource in resources)
        {
            if ((int)SceneSingleton<Belmera.Common.Profiles.ProfileManager>.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().GetPersistentResourceCount(resource.name) > 0) {
                ++count;
            }
        }

        text.text = count.ToString();
    }

    void OnDisable()
    {
        HiddenObject.HiddenObjectFoundHandler -= OnHiddenObjectFound;
    }
}
