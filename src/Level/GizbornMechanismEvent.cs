/*
 * Event carrying a GizbornMechanismEventType subtype and the mechanism's LevelObject as its
 * target.
 */
using Belmera.Common.Events;
using Belmera.Game.LevelObject;

namespace Level
{
    public class GizbornMechanismEvent: BaseEvent<GizbornMechanismEventType, LevelObject>
    {
        public GizbornMechanismEvent(GizbornMechanismEventType subtype, LevelObject target)
        {
            Target = target;
            EventSubtype = subtype;
        }
    }
}
