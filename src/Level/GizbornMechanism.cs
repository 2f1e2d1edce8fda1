/*
 * Drives a timed mechanism from the state of the LevelObject on the same GameObject. The mechanism
 * listens only to events for that object. When the object enters "Processing" and at least one
 * target is in an acceptable state, an internal timer starts. Otherwise the object is sent back to
 * "Idle". Update advances the timer, dispatches progress events and, once _processingTime is
 * reached, sets the object to "Fire". When the object reports "Fired", the first acceptable target
 * at or after _currentTargetIndex, wrapping around, is switched to _targetStateName. Targets come
 * from the serialized array, or are found by tag on each event when that array is empty.
 */
using System.Linq;
using Belmera.Common.Events;
using Belmera.Game.LevelObject;
using Belmera.Utils.Singleton;
using UnityEngine;

namespace Level
{
    public class GizbornMechanism : MonoBehaviour
    {
        /// <summary>
        /// Internal mirror of the object's state. It is Processing only while the timer runs.
        /// </summary>
        public enum GizbornMechanismState { Idle, Processing }
        
        [SerializeField] private LevelObject[] _targets;
        [SerializeField] private string[] _targetAcceptableStateNames;
        [SerializeField] private string _targetStateName;
        [SerializeField] private float _processingTime;
        [SerializeField] private string _targetTag;
        
        /// <summary>
        /// Where the cyclic target search starts. It is re-randomized only when targets are found
        /// by tag.
        /// </summary>
        private int _currentTargetIndex;
        
        private GizbornMechanismState _state;
        private float _currentStateTime;

        private LevelObject _gizborn;

        public GizbornMechanismState State => _state;
        public LevelObject Gizborn => _gizborn;
        /// <summary>
        /// Progress of the timer; for example, 1.5 s into a 3 s processing time gives 0.5.
        /// </summary>
        public float Ratio => _currentStateTime / _processingTime;

        
        private void Start()
        {
            _currentTargetIndex = 0;
            _currentStateTime = 0;
            _state = GizbornMechanismState.Idle;
            _gizborn = GetComponent<LevelObject>();
        }

        private void OnEnable()
        {
            // Subscribing in OnEnable and unsubscribing in OnDisable means a disabled mechanism
            // ignores state changes.
            SceneSingleton<EventManager>.Instance.AddEventListener<LevelObjectEvent>(OnLevelObjectEvent);
        }

        private void OnDisable()
        {
            SceneSingleton<EventManager>.Instance?.RemoveEventListener<LevelObjectEvent>(OnLevelObjectEvent);
        }

        private void OnLevelObjectEvent(LevelObjectEvent levelObjectEvent)
        {
            if (levelObjectEvent.Target != _gizborn) return;
            
            //проверка внутреннего или внешнего задания целей
            LevelObject[] targets = _targets;
            // Random.Range with ints excludes the upper bound, so any tagged target can be the
            // starting pick.
            if (targets.Length == 0)
            {
                // The scene is searched again on every event for this object, and tagged objects
                // without a LevelObject are dropped.
                targets = GameObject.FindGameObjectsWithTag(_targetTag)
                    .Select(go => go.GetComponent<LevelObject>())
                    .Where(lo => lo != null)
                    .ToArray();
                _currentTargetIndex = Random.Range(0, targets.Length);
            }

            // The check on _state makes only the first Processing event start the timer, so
            // repeated events do not reset it.
            if (_gizborn.CurrentStateName == "Processing" && _state != GizbornMechanismState.Processing)
            {
                if (targets.Any(target => _targetAcceptableStateNames.Contains(target.CurrentStateName)))
                {
                    _currentStateTime = 0;
                    _state = GizbornMechanismState.Processing;
                    SceneSingleton<EventManager>.Instance.DispatchEvent(new GizbornMechanismEvent(GizbornMechanismEventType.Processing, _gizborn));
                }
                else
                {
                    _gizborn.CurrentStateName = "Idle";
                }

                return;
            }

            // Any state other than Processing stops the timer, which also stops Update's work.
            if (_gizborn.CurrentStateName != "Processing")
            {
                _state = GizbornMechanismState.Idle;
            }
            
            // The object is put back to Idle before the search, so this runs once per Fired state.
            if (_gizborn.CurrentStateName == "Fired")
            {
                _gizborn.CurrentStateName = "Idle";
                var index = _currentTargetIndex;
                // Cyclic scan. With 3 targets and a start index of 1, it checks 1, 2, 0. If it
                // comes back to 1 with no match, it returns without changing any target.
                while(!_targetAcceptableStateNames.Contains(targets[index].CurrentStateName))
                {
                    index++;
                    if (index == targets.Length)
                    {
                        index = 0;
                    }

                    if (index == _currentTargetIndex)
                    {
                        return;
                    }
                }
                targets[index].CurrentStateName = _targetStateName;
            }
            
            
        }
        
        private void Update()
        {
            // The timer only advances while processing.
            if (_state != GizbornMechanismState.Processing) return;
            
            _currentStateTime += Time.deltaTime;
            SceneSingleton<EventManager>.Instance.DispatchEvent(new GizbornMechanismEvent(GizbornMechanismEventType.Update, _gizborn));
            if (_currentStateTime >= _processingTime)
            {
                _gizborn.CurrentStateName = "Fire";
                SceneSingleton<EventManager>.Instance.DispatchEvent(new GizbornMechanismEvent(GizbornMechanismEventType.Fire, _gizborn));
            }
        }
    }
}
