/*
 * Steps its own level object through the state names "Processing", "Fire", "Fired" and "Idle", and
 * catches one target per shot. Each level object event for this object is handled here. When the
 * object enters "Processing" and more than one eligible target is listed, the component starts
 * timing, and Update counts up to _processingTime before setting "Fire". On "Fired" it catches the
 * next free target, starting from a random index, and removes it from the list. Listeners are
 * added in OnEnable and removed in OnDisable.
 */
using System.Collections.Generic;
using System.Linq;
using Belmera.Common.Events;
using Belmera.Game.Events;
using Belmera.Game.Level;
using Belmera.Game.LevelObject;
using Belmera.Game.LevelObject.Components.StateMachine;
using Belmera.Utils.Singleton;
using UnityEngine;

namespace Level
{
    public class GizbornMechanismTrebuchet : MonoBehaviour
    {
        [SerializeField]
        private string[] _targetAcceptableStateNames;
        
        [SerializeField]
        private string _targetStateName;

        [SerializeField]
        private float _processingTime;

        private int _currentTargetIndex;

        private GizbornMechanismState _state;
        
        private float _currentStateTime;

        private LevelObject _gizborn;
        public TrebuchetTarget[] targets;

        public GizbornMechanismState State => _state;
        
        public LevelObject Gizborn => _gizborn;
        
        public float Ratio => _currentStateTime / _processingTime;

        private void Start()
        {
            _currentTargetIndex = 0;
            _currentStateTime = 0;
            _state = GizbornMechanismState.Idle;
            // Start empties the list, so the first matching event rebuilds it from the scene.
            targets = new TrebuchetTarget[0];
        }

        private void OnEnable()
        {
            _gizborn = GetComponent<LevelObject>();
            Belmera.Utils.Singleton.SceneSingleton<Belmera.Common.Events.EventManager>.Instance.AddEventListener<LevelObjectEvent>(OnLevelObjectEvent);
        }

        private void OnDisable()
        {
            Belmera.Utils.Singleton.SceneSingleton<Belmera.Common.Events.EventManager>.Instance?.RemoveEventListener<LevelObjectEvent>(OnLevelObjectEvent);
        }

        private void OnLevelObjectEvent(LevelObjectEvent levelObjectEvent)
        {
            // Events for other objects are ignored by comparing GameObject instance IDs.
            if (levelObjectEvent.Target.gameObject.GetInstanceID() != _gizborn.gameObject.GetInstanceID())
            {
                return;
            }

            // The list is rebuilt whenever it holds one target or none, keeping only targets that
            // report IsTarget and are not caught. The integer Random.Range excludes its upper
            // bound, so 3 targets give a start index of 0, 1 or 2, and 0 targets give 0.
            if (targets.Length <= 1)
            {
                targets = GameObject.FindObjectsOfType<TrebuchetTarget>().Where(go => go.IsTarget() && !go.IsCaught()).ToArray();
                _currentTargetIndex = Random.Range(0, targets.Length);
            }

            if (_gizborn.CurrentStateName == "Processing" && _state != GizbornMechanismState.Processing)
            {
                // Processing needs at least two listed targets and at least one still eligible.
                // Otherwise the object is sent straight back to "Idle".
                if (targets.Any(target => !target.IsCaught() && target.IsTarget()) && targets.Length > 1)
                {
                    _currentStateTime = 0.0f;
                    _state = GizbornMechanismState.Processing;
                    Belmera.Utils.Singleton.SceneSingleton<Belmera.Common.Events.EventManager>.Instance.DispatchEvent(new GizbornMechanismEvent(GizbornMechanismEventType.Processing, _gizborn));
                    return;
                }
                else
                {
                    _gizborn.CurrentStateName = "Idle";
                    return;
                }
            }
            else
            {
                // Any state name other than "Processing" resets the internal state, which stops
                // the timer in Update.
                if (_gizborn.CurrentStateName != "Processing")
                {
                    _state = GizbornMechanismState.Idle;
                }
            }
            if (_gizborn.CurrentStateName == "Fired")
            {
                _gizborn.CurrentStateName = "Idle";

                var index = _currentTargetIndex;
                // Scans forward from the start index and wraps to 0 at the end, looking for a
                // target that is both a target and free. If the scan returns to the start index,
                // nothing is caught.
                while (targets[index].IsTarget() == false || targets[index].IsFree() == false)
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
                targets[index].Catch();
                var newTargets = new List<TrebuchetTarget>(targets);
                // The caught target is dropped from the array. If the start index now points past
                // the end, it resets to 0; for example, index 2 in a list shrunk from 3 items to 2
                // becomes 0.
                newTargets.RemoveAt(index);
                targets = newTargets.ToArray();
                if (_currentTargetIndex >= targets.Length)
                {
                    _currentTargetIndex = 0;
                }
            }
        }

        private void Update()
        {
            if (_state != GizbornMechanismState.Processing)
            {
                return;
            }
            // Ratio grows with this timer, so 1.5 s of a 3 s _processingTime gives 0.5.
            _currentStateTime += Time.deltaTime;
            Belmera.Utils.Singleton.SceneSingleton<Belmera.Common.Events.EventManager>.Instance.DispatchEvent(new GizbornMechanismEvent(GizbornMechanismEventType.Update, _gizborn));
            // Fire events keep being sent each frame until an event for this object shows a state
            // name other than "Processing" and resets the state.
            if (_currentStateTime >= _processingTime)
            {
                _gizborn.CurrentStateName = "Fire";
                Belmera.Utils.Singleton.SceneSingleton<Belmera.Common.Events.EventManager>.Instance.DispatchEvent(new GizbornMechanismEvent(GizbornMechanismEventType.Fire, _gizborn));
            }
        }
        public enum GizbornMechanismState
        {
            Idle,
            Processing
        }
    }
}
