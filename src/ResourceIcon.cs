/*
 * Shows a resource sprite over a worker and hides it again. A work component may send a data
 * update while its level object started the worker's current task and has resources for workers.
 * The first sprite of the first resource for that object's current state is then put on the
 * renderer and shown. A runner-backpack event for this object's own level object hides the
 * renderer. Both handlers stay subscribed to the scene event manager from enable to disable.
 */
using Belmera.Common.Events;
using Belmera.Game.LevelObject;
using Belmera.Game.LevelObject.Components.Runner;
using Belmera.Game.LevelObject.Components.Task;
using Belmera.Game.LevelObject.Components.Work;
using Belmera.Game.LevelObject.Components.Worker;
using Belmera.Game.Resources;
using Belmera.Belmera.Game.LevelObject;
using Belmera.Utils.Singleton;
using System.Linq;
using UnityEngine;

public class ResourceIcon : MonoBehaviour
{
    [SerializeField] private SpriteRenderer spriteRenderer;
    private WorkerComponent worker;
    private LevelObject levelObject;

    private void OnEnable()
    {
        worker = GetComponent<WorkerComponent>();
        levelObject = GetComponent<LevelObject>();
        SceneSingleton<EventManager>.Instance.AddEventListener<WorkComponentEvent>(OnAddResource);
        SceneSingleton<EventManager>.Instance.AddEventListener<RunnerBackpackEvent>(OnAddResource);
    }

    private void OnAddResource(WorkComponentEvent obj)
    {
        // The event only counts if it comes from the object that started this worker's task, so
        // updates from other work sites leave the icon unchanged.
        if (worker.CurrentTask != null && obj.Target.LevelObject == worker.CurrentTask.Initiator && obj.EventSubtype == WorkComponentEventType.DataUpdate && obj.Target.HasResorcesForWorker())
        {
            var resources = obj.Target.GetResourcesForWorker(obj.Target.LevelObject.CurrentStateName).ToArray();
            if (resources != null && resources.Length > 0)
            {
                // Indexing either array throws when it is empty; the catch logs and leaves the
                // renderer as it was.
                try
                {
                    spriteRenderer.sprite = resources[0].Resource.Sprite[0];
                    spriteRenderer.enabled = true;
                }
                catch
                {
                    Debug.LogError("Resource sprite is null");
                }
            }
        }
    }

    private void OnDisable()
    {
        SceneSingleton<EventManager>.Instance?.RemoveEventListener<WorkComponentEvent>(OnAddResource);
        SceneSingleton<EventManager>.Instance?.RemoveEventListener<RunnerBackpackEvent>(OnAddResource);
    }

    private void OnAddResource(RunnerBackpackEvent obj)
    {
        if (obj.Target.LevelObject == levelObject)
        {
            spriteRenderer.enabled = false;
        }
    }
}
