// Stand-in for the Belmera framework's game layer (Belmera.Game): resources, the level with its
// config, conditions and clock, bonuses, and the plain engine parts - level objects and their
// states, highlights, workers, work and runner components, the task manager and the navigation
// graph. These keep the state the game reads and change it through the few members the engine
// would call, each change dispatching the event the game listens for.
using System;
using System.Collections.Generic;
using System.Linq;
using Belmera.Common;
using Belmera.Common.Events;
using Belmera.Common.Profiles;
using Belmera.Game.LevelObject.Components.Work;
using Belmera.Game.LevelObject.Components.Worker;
using Belmera.Game.NavGraph;
using Belmera.Game.Resources;
using Belmera.Game.TaskManagement;
using Belmera.Utils.Singleton;
using UnityEngine;
using LevelObjectType = Belmera.Game.LevelObject.LevelObject;

namespace Belmera.Game.Resources
{
    public class Resource : ScriptableObject
    {
        [SerializeField] private Sprite[] _sprite = new Sprite[0];
        [SerializeField] private bool _persistent;

        public Sprite[] Sprite => _sprite;

        /// <summary>A persistent resource's count lives in the player's profile.</summary>
        public bool Persistent => _persistent;
    }

    public class ResourceValue
    {
        public Resource Resource;
        public int Count;
    }
}

namespace Belmera.Game.Level
{
    public abstract class LevelConfig : ScriptableObject
    {
        public abstract bool ResourcesAreLimited { get; }
        public abstract IEnumerable<string> CheatResourcesNames { get; }
        public abstract IEnumerable<LevelCondition> WinConditions { get; }
        public abstract IEnumerable<LevelCondition> LooseConditions { get; }
        public abstract IEnumerable<LevelCondition> Dialogs { get; }
        public abstract IEnumerable<LevelCondition> Tutorials { get; }
    }

    public abstract class LevelCondition : ScriptableObject
    {
        public abstract bool IsFulfilled(Level level);
    }

    /// <summary>Holds once the level has at least Count of its resource.</summary>
    public class LevelGoal : LevelCondition
    {
        [SerializeField] private Resource _resource;
        [SerializeField] private int _count;

        public override bool IsFulfilled(Level level) => level.GetResourceCount(_resource) >= _count;
    }

    public enum LevelEventType { WinConditionsFulfilled }

    public class LevelEvent : BaseEvent<LevelEventType, Level>
    {
        public LevelEvent(LevelEventType subtype, Level target) : base(subtype, target)
        {
        }
    }

    /// <summary>The running level: resources, play clock, win conditions and the cheat key.</summary>
    public class Level : SceneSingleton<Level>
    {
        public const KeyCode CheatKey = KeyCode.F1;
        private const int CheatStock = 100;

        [SerializeField] private LevelConfig _levelConfig;
        private readonly Dictionary<string, float> _resources = new Dictionary<string, float>();
        private bool _winDispatched;

        public LevelConfig LevelConfig => _levelConfig;
        public bool Paused { get; set; }
        public bool Started { get; set; }

        /// <summary>Seconds played while started and not paused.</summary>
        public float PlayTime { get; private set; }

        private static PlayerProfile Profile => ProfileManager.Instance.GetActiveProfile<PlayerProfile>();

        public float GetResourceCount(Resource resource) =>
            resource.Persistent ? Profile.GetPersistentResourceCount(resource.name)
            : _resources.TryGetValue(resource.name, out var count) ? count : 0;

        public void ModifyResourceCount(ResourceValue value)
        {
            var count = GetResourceCount(value.Resource) + value.Count;
            if (value.Resource.Persistent) Profile.SavePersistentResourceCount(value.Resource.name, count);
            else _resources[value.Resource.name] = count;
        }

        private void Update()
        {
            if (_levelConfig == null) return;
            if (Started && !Paused) PlayTime += Time.deltaTime;
            if (Cheats.Enabled && Input.GetKeyUp(CheatKey))
                foreach (var name in _levelConfig.CheatResourcesNames)
                    _resources[name] = (_resources.TryGetValue(name, out var count) ? count : 0) + CheatStock;
            if (_winDispatched || !_levelConfig.WinConditions.Any() || !_levelConfig.WinConditions.All(c => c.IsFulfilled(this))) return;
            _winDispatched = true;
            EventManager.Instance.DispatchEvent(new LevelEvent(LevelEventType.WinConditionsFulfilled, this));
        }
    }
}

namespace Belmera.Game.Bonuses
{
    public class Bonus : ScriptableObject
    {
        public string titleKey;
        public string descriptionKey;
    }

    public enum BonusEventType { Requested, Released }

    public class BonusEvent : BaseEvent<BonusEventType, Bonus>
    {
        public BonusEvent(BonusEventType subtype, Bonus target) : base(subtype, target)
        {
        }
    }
}

namespace Belmera.Game.LevelObject
{
    [Serializable]
    public class LevelObjectState
    {
        public string Name;
        public List<Task> Tasks = new List<Task>();

        /// <summary>Optional: the state that follows after Duration seconds (an animation).</summary>
        public string NextState;
        public float Duration;
    }

    public enum LevelObjectEventType { StateChanged, Deleted }

    public class LevelObjectEvent : BaseEvent<LevelObjectEventType, LevelObject>
    {
        public LevelObjectEvent(LevelObjectEventType subtype, LevelObject target) : base(subtype, target)
        {
        }
    }

    /// <summary>An object of the level with named states; a click queues the current state's
    /// tasks.</summary>
    public class LevelObject : MonoBehaviour
    {
        [SerializeField] private List<LevelObjectState> _states = new List<LevelObjectState>();
        [SerializeField] private string _currentStateName;
        private float _stateTime;

        public string CurrentStateName
        {
            get => _currentStateName;
            set
            {
                _currentStateName = value;
                _stateTime = 0;
                EventManager.Instance.DispatchEvent(new LevelObjectEvent(LevelObjectEventType.StateChanged, this));
            }
        }

        public LevelObjectState CurrentState => _states.Find(s => s.Name == _currentStateName);

        private void Update()
        {
            var state = CurrentState;
            if (string.IsNullOrEmpty(state?.NextState)) return;
            _stateTime += Time.deltaTime;
            if (_stateTime >= state.Duration) CurrentStateName = state.NextState;
        }

        private void OnMouseDown()
        {
            foreach (var task in CurrentState?.Tasks ?? new List<Task>())
                TaskManager.Instance.QueueTask(task, this, this);
        }

        private void OnDestroy() => EventManager.Instance?.DispatchEvent(new LevelObjectEvent(LevelObjectEventType.Deleted, this));
    }

    /// <summary>Puts the highlight material on its renderers while NeedsHighlight holds for the
    /// object of the last event, and the original materials back when it stops holding.</summary>
    public class Highlight : MonoBehaviour
    {
        [SerializeField] private Material _highlightMaterial;
        private readonly Dictionary<SpriteRenderer, Material> _originals = new Dictionary<SpriteRenderer, Material>();
        private bool _highlighted;

        protected Material HighlightMaterial => _highlightMaterial;
        protected SpriteRenderer[] Renderers { get; private set; } = new SpriteRenderer[0];

        protected virtual SpriteRenderer[] GetRenderers() => GetComponentsInChildren<SpriteRenderer>();

        protected virtual bool NeedsHighlight(LevelObject levelObject) =>
            levelObject == GetComponent<LevelObject>() && levelObject.CurrentState?.Tasks?.Count > 0;

        protected virtual void Awake()
        {
            Renderers = GetRenderers();
            EventManager.Instance.AddEventListener<LevelObjectEvent>(OnLevelObjectEvent);
        }

        private void OnDestroy() => EventManager.Instance?.RemoveEventListener<LevelObjectEvent>(OnLevelObjectEvent);

        private void OnLevelObjectEvent(LevelObjectEvent levelObjectEvent)
        {
            Renderers = GetRenderers();
            var target = levelObjectEvent.Target;
            if (target != GetComponent<LevelObject>() && !target.GetComponentsInChildren<SpriteRenderer>().Any(Renderers.Contains)) return;
            var needs = NeedsHighlight(target);
            if (needs == _highlighted) return;
            _highlighted = needs;
            if (needs) StartHighlight();
            else StopHighlight();
        }

        protected virtual void StartHighlight()
        {
            foreach (var spriteRenderer in Renderers)
            {
                _originals[spriteRenderer] = spriteRenderer.material;
                spriteRenderer.material = _highlightMaterial;
            }
        }

        protected virtual void StopHighlight()
        {
            foreach (var pair in _originals) pair.Key.material = pair.Value;
            _originals.Clear();
        }
    }
}

namespace Belmera.Game.LevelObject.Components.AudioComponent
{
    public class AudioComponent : MonoBehaviour
    {
    }
}

namespace Belmera.Game.LevelObject.Components.Worker
{
    public class WorkerComponent : MonoBehaviour
    {
        public TaskInQueue CurrentTask { get; set; }
    }
}

namespace Belmera.Game.LevelObject.Components.Work
{
    public enum WorkComponentEventType { DataUpdate }

    public class WorkComponentEvent : BaseEvent<WorkComponentEventType, WorkComponent>
    {
        public WorkComponentEvent(WorkComponentEventType subtype, WorkComponent target) : base(subtype, target)
        {
        }
    }

    /// <summary>A place of work: its waypoints, its current task and the resources it offers
    /// workers by state.</summary>
    public class WorkComponent : MonoBehaviour
    {
        [SerializeField] private List<NavGraphPoint> _waypoints = new List<NavGraphPoint>();
        private readonly Dictionary<string, List<ResourceValue>> _resources = new Dictionary<string, List<ResourceValue>>();

        public LevelObjectType LevelObject => GetComponent<LevelObjectType>();
        public TaskInQueue CurrentTask { get; set; }

        public bool HasResorcesForWorker() => _resources.Values.Any(r => r.Count > 0);

        public IEnumerable<ResourceValue> GetResourcesForWorker(string stateName) =>
            _resources.TryGetValue(stateName, out var resources) ? resources : Enumerable.Empty<ResourceValue>();

        public void SetResourcesForWorker(string stateName, IEnumerable<ResourceValue> resources)
        {
            _resources[stateName] = resources.ToList();
            EventManager.Instance.DispatchEvent(new WorkComponentEvent(WorkComponentEventType.DataUpdate, this));
        }

        /// <summary>The waypoint with the shortest path from the edges, and that path's length.</summary>
        public (NavGraphPoint, float) GetNearestFreeWaypointWithDistance(List<NavGraphEdge> fromEdges, bool throughBlocked)
        {
            var path = new Stack<Vector2>();
            return _waypoints.Select(w => (w, NavGraph.NavGraph.Instance.GetPath(fromEdges, w, path, throughBlocked)))
                .OrderBy(p => p.Item2).FirstOrDefault();
        }
    }
}

namespace Belmera.Game.LevelObject.Components.Runner
{
    public enum RunnerBackpackEventType { Changed }

    public class RunnerBackpackEvent : BaseEvent<RunnerBackpackEventType, RunnerComponent>
    {
        public RunnerBackpackEvent(RunnerBackpackEventType subtype, RunnerComponent target) : base(subtype, target)
        {
        }
    }

    /// <summary>A runner carrying resources in its backpack.</summary>
    public class RunnerComponent : MonoBehaviour
    {
        public LevelObjectType LevelObject => GetComponent<LevelObjectType>();
        public ResourceValue Backpack { get; private set; }

        public void SetBackpack(ResourceValue backpack)
        {
            Backpack = backpack;
            EventManager.Instance.DispatchEvent(new RunnerBackpackEvent(RunnerBackpackEventType.Changed, this));
        }
    }
}

namespace Belmera.Game.TaskManagement
{
    public class Task : ScriptableObject
    {
    }

    public class TaskInQueue
    {
        public Task Task;
        public LevelObjectType Target;
        public LevelObjectType Initiator;
        public List<WorkerComponent> Workers = new List<WorkerComponent>();
    }

    public enum TaskManagerEventType { TaskInQueued, TaskInDequeued }

    public class TaskInQueueEvent : BaseEvent<TaskManagerEventType, TaskInQueue>
    {
        public TaskInQueueEvent(TaskManagerEventType subtype, TaskInQueue target) : base(subtype, target)
        {
        }
    }

    /// <summary>Queues tasks and hands them to free workers, one each frame per free worker.</summary>
    public class TaskManager : SceneSingleton<TaskManager>
    {
        private readonly List<TaskInQueue> _queue = new List<TaskInQueue>();

        public TaskInQueue QueueTask(Task task, LevelObjectType target, LevelObjectType initiator)
        {
            var taskInQueue = new TaskInQueue { Task = task, Target = target, Initiator = initiator };
            _queue.Add(taskInQueue);
            EventManager.Instance.DispatchEvent(new TaskInQueueEvent(TaskManagerEventType.TaskInQueued, taskInQueue));
            return taskInQueue;
        }

        private void Update()
        {
            foreach (var task in _queue.ToArray())
            {
                var worker = FindObjectsOfType<WorkerComponent>().FirstOrDefault(w => w.CurrentTask == null);
                if (worker == null) return;
                _queue.Remove(task);
                task.Workers.Add(worker);
                worker.CurrentTask = task;
                var work = task.Target.GetComponent<WorkComponent>();
                if (work != null) work.CurrentTask = task;
                EventManager.Instance.DispatchEvent(new TaskInQueueEvent(TaskManagerEventType.TaskInDequeued, task));
            }
        }

        public void CancelTask(TaskInQueue task)
        {
            _queue.Remove(task);
            foreach (var worker in FindObjectsOfType<WorkerComponent>().Where(w => w.CurrentTask == task)) worker.CurrentTask = null;
            foreach (var work in FindObjectsOfType<WorkComponent>().Where(w => w.CurrentTask == task)) work.CurrentTask = null;
        }
    }
}

namespace Belmera.Game.NavGraph
{
    public class NavGraphEdge
    {
        public NavGraphPoint A, B;
        public bool Blocked;
    }

    public class NavGraphPoint : MonoBehaviour
    {
        public List<NavGraphEdge> AffectedEdges = new List<NavGraphEdge>();
    }

    public class NavGraphAgent : MonoBehaviour
    {
        [SerializeField] private float _speed = 1;

        public float Speed { get => _speed; set => _speed = value; }
    }

    public class NavGraph : SceneSingleton<NavGraph>
    {
        /// <summary>Shortest path from the point the edges share to toPoint; popping the stack gives
        /// its points from the first step to the end. Blocked edges are passed only with
        /// throughBlocked, and then a point with x = float.MaxValue stands before the first point
        /// past a blocked edge. Returns the length (infinity when there is no path).</summary>
        public float GetPath(List<NavGraphEdge> fromEdges, NavGraphPoint toPoint, Stack<Vector2> path, bool throughBlocked)
        {
            path.Clear();
            var distance = new Dictionary<NavGraphPoint, float>();
            var previous = new Dictionary<NavGraphPoint, NavGraphEdge>();
            foreach (var start in fromEdges.SelectMany(e => new[] { e.A, e.B }).GroupBy(p => p).Where(g => g.Count() == fromEdges.Count))
                distance[start.Key] = 0;
            var open = distance.Keys.ToList();
            while (open.Count > 0)
            {
                var point = open.OrderBy(p => distance[p]).First();
                open.Remove(point);
                foreach (var edge in point.AffectedEdges.Where(e => throughBlocked || !e.Blocked))
                {
                    var next = edge.A == point ? edge.B : edge.A;
                    var length = distance[point] + Vector2.Distance(point.transform.position, next.transform.position);
                    if (distance.TryGetValue(next, out var known) && known <= length) continue;
                    distance[next] = length;
                    previous[next] = edge;
                    open.Add(next);
                }
            }
            if (!distance.ContainsKey(toPoint)) return float.PositiveInfinity;
            var steps = new List<(NavGraphPoint point, bool blocked)>();
            for (var p = toPoint; previous.TryGetValue(p, out var edge); p = edge.A == p ? edge.B : edge.A)
                steps.Insert(0, (p, edge.Blocked));
            var firstBlocked = steps.FindIndex(s => s.blocked);
            for (var i = steps.Count - 1; i >= 0; i--)
            {
                path.Push(steps[i].point.transform.position);
                if (i == firstBlocked) path.Push(new Vector2(float.MaxValue, 0));
            }
            return distance[toPoint];
        }
    }
}

namespace Belmera.Belmera.Game.LevelObject
{
    // Only imported by the game; a type keeps the namespace in the assembly.
    internal static class NamespaceMarker
    {
    }
}

namespace Belmera.Game.Utils
{
    // Only imported by the game; a type keeps the namespace in the assembly.
    internal static class NamespaceMarker
    {
    }
}

namespace Belmera.Game.Events
{
    // Only imported by the game; a type keeps the namespace in the assembly.
    internal static class NamespaceMarker
    {
    }
}

namespace Belmera.Game.LevelObject.Components.Task
{
    // Only imported by the game; a type keeps the namespace in the assembly.
    internal static class NamespaceMarker
    {
    }
}

namespace Belmera.Game.LevelObject.Components.StateMachine
{
    // Only imported by the game; a type keeps the namespace in the assembly.
    internal static class NamespaceMarker
    {
    }
}
