/*
 * Trigger asset that reacts to GizbornMechanismEvent.
 */
using Belmera.Common.Triggers;
using UnityEngine;

namespace Level
{
    [CreateAssetMenu(menuName = "CountryHeroes/Triggers/GizbornMechanismTrigger")]
    public class GizbornMechanismTrigger : Trigger<GizbornMechanismEvent, GizbornMechanismEventType, Belmera.Game.LevelObject.LevelObject>
    {
        public override bool EventFitsConditions(GizbornMechanismEvent triggerEvent, TriggerHandler<GizbornMechanismEvent, GizbornMechanismEventType, Belmera.Game.LevelObject.LevelObject> triggerHandler)
        {
            // Every event fits, whatever its subtype or target object.
            return true;
        }
    }
}
