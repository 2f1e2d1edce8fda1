/*
 * Shortens the cooldown of every bonus button in the scene by deltaTime when this object's own
 * level object is in the target state.
 */
using Level.Bonuses;
using Belmera.Common.Events;
using Belmera.Game.LevelObject;
using Belmera.Utils.Singleton;
using UnityEngine;

public class Villager : MonoBehaviour
{
    [SerializeField] private float deltaTime = 10f;
    LevelObject levelObject;
    [SerializeField] private string targetStateName = "Thanks";

    private void OnEnable()
    {
        levelObject = GetComponent<LevelObject>();
        SceneSingleton<EventManager>.Instance.AddEventListener<LevelObjectEvent>(OnLevelObjectEvent);

    }

    private void OnLevelObjectEvent(LevelObjectEvent levelObjectEvent)
    {
        if (levelObjectEvent.Target.GetInstanceID() != levelObject.GetInstanceID())
        {
            return;
        }

        // This checks the current state, not a change into it, so each non-Deleted event this
        // object raises while in that state cuts the cooldowns again.
        if (levelObjectEvent.Target.CurrentStateName == targetStateName && levelObjectEvent.EventSubtype != LevelObjectEventType.Deleted)
        {
            DecreaseBonusesCooldown();
        }
    }

    private void DecreaseBonusesCooldown()
    {
        foreach (var bonus in GameObject.FindObjectsOfType<BonusButton>())
        {
            bonus.DecreaseCooldown(deltaTime);
        }
    }

    private void OnDisable()
    {
        SceneSingleton<EventManager>.Instance?.RemoveEventListener<LevelObjectEvent>(OnLevelObjectEvent);
    }
}
