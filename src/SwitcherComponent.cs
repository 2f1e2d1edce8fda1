/*
 * Switches a target level object to a set state when a watched task is queued, or, with
 * whenTaskStarted, when it is dequeued. It does so only for queue entries whose target is this
 * game object.
 */
using Belmera.Common.Events;
using Belmera.Game.LevelObject;
using Belmera.Game.TaskManagement;
using Belmera.Utils.Singleton;
using UnityEngine;

public class SwitcherComponent : MonoBehaviour
{
    [Header("Состояние, в которое нужно переключить объект")]
    [SerializeField] private string state = "Idle 2";
    [Header("Отслеживаемая задача")]
    [SerializeField] private Task turnOff;
    [SerializeField] private bool whenTaskStarted;
    [Header("Целевой объект")]
    [SerializeField] private LevelObject targetObject;

    private void OnEnable()
    {
        SceneSingleton<EventManager>.Instance.AddEventListener<TaskInQueueEvent>(OnTaskEvent);
    }

    private void OnDisable()
    {
        SceneSingleton<EventManager>.Instance?.RemoveEventListener<TaskInQueueEvent>(OnTaskEvent);
    }

    private void OnTaskEvent(TaskInQueueEvent taskInQueueEvent)
    {
        // With whenTaskStarted false only additions to the queue match; with it true only removals
        // from the queue match.
        if (((taskInQueueEvent.EventSubtype == TaskManagerEventType.TaskInQueued) && !whenTaskStarted)
            || ((taskInQueueEvent.EventSubtype == TaskManagerEventType.TaskInDequeued) && whenTaskStarted))
        {
            if (taskInQueueEvent.Target.Task == turnOff)
            {
                TurnOff(taskInQueueEvent.Target);
            }
        }
    }

    private void TurnOff(TaskInQueue obj)
    {
        // Entries for the same task on other objects are ignored.
        if (obj.Target.gameObject == this.gameObject)
        {
            targetObject.CurrentStateName = state;
        }
    }
}
