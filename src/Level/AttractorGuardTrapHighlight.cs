/*
 * Collects the sprite renderers of one numbered group of level objects (guards, an attractor and a
 * trap) for the Highlight base class, and decides whether a given object should glow. GetRenderers
 * finds the objects by tag and stores them in fields. NeedsHighlight reads those fields, so
 * GetRenderers must run before it.
 */
using System.Collections.Generic;
using System.Linq;
using Belmera.Game.LevelObject;
using UnityEngine;

namespace Level
{
    public class AttractorGuardTrapHighlight : Highlight
    {
        [SerializeField]
        private int _groupIndex;

        private LevelObject[] _guards;
        private LevelObject _attractor;
        private LevelObject _trap;

        public LevelObject[] Guards => _guards;

        public LevelObject Attractor => _attractor;

        public LevelObject Trap => _trap;

        protected override SpriteRenderer[] GetRenderers()
        {
            var result = new List<SpriteRenderer>();
            // Tags are built from the serialized group index, so index 2 gives "GuardGroup2". Each
            // tagged guard adds every sprite renderer in its children.
            _guards = GameObject.FindGameObjectsWithTag($"GuardGroup{_groupIndex}")?.Select(g => g.GetComponent<LevelObject>()).ToArray();
            _attractor = GameObject.FindGameObjectWithTag($"AttractorObjectGroup{_groupIndex}")?.GetComponent<LevelObject>();
            _trap = GameObject.FindGameObjectWithTag($"TrapGroup{_groupIndex}")?.GetComponent<LevelObject>();

            if (_guards != null && _guards.Length > 0)
            {
                result.AddRange(_guards.SelectMany(g => g.GetComponentsInChildren<SpriteRenderer>()));
            }
            if (_attractor != null)
            {
                result.AddRange(_attractor.GetComponentsInChildren<SpriteRenderer>());
            }
            if (_trap != null)
            {
                result.AddRange(_trap.GetComponentsInChildren<SpriteRenderer>());
            }

            return result.ToArray();
        }

        protected override bool NeedsHighlight(LevelObject targetLevelObject)
        {
            if (!_guards.Contains(targetLevelObject) && targetLevelObject != _attractor && targetLevelObject != _trap)
            {
                return false;
            }
            // A member of the group glows only while the attractor or the trap has at least one
            // task in its current state. A null anywhere in either chain makes that side false.
            return _attractor?.CurrentState?.Tasks?.Count > 0 || _trap?.CurrentState?.Tasks?.Count > 0;
        }
    }
}
