/*
 * Marks an object as a trebuchet target and handles its capture. Other code can ask whether it is
 * caught, a target or free. Catch puts it into a caught state, shows trap instances, enables its
 * collider and cancels the work tasks its worker is tied to. A later state change to any state
 * other than the two caught states disables the collider again.
 */
using Belmera.Common.Events;
using Belmera.Game.LevelObject;
using Belmera.Game.LevelObject.Components.Worker;
using Belmera.Utils.Singleton;
using System.Collections.Generic;
using UnityEngine;

public class TrebuchetTarget : MonoBehaviour
{
    [Header("Герой не должен подвергаться обстрелу")]
    [SerializeField] private bool isNotTarget;
    [SerializeField] private List<string> states;
    [SerializeField] private string catchedState = "Catched";
    [SerializeField] private string catchedState2 = "Catched2";
    [SerializeField] private CapsuleCollider2D capsuleCollider;
    [SerializeField] private GameObject trap;

    private LevelObject levelObject;

    private void OnEnable()
    {
        levelObject = GetComponent<LevelObject>();
        SceneSingleton<EventManager>.Instance.AddEventListener<LevelObjectEvent>(OnLevelObjectEvent);
    }

    private void OnDisable()
    {
        SceneSingleton<EventManager>.Instance?.RemoveEventListener<LevelObjectEvent>(OnLevelObjectEvent);
    }

    private void OnLevelObjectEvent(LevelObjectEvent obj)
    {
        // Instance IDs match this exact level object, so events from other objects are ignored.
        if (obj.Target.GetInstanceID() == levelObject.GetInstanceID() && obj.EventSubtype == LevelObjectEventType.StateChanged &&
            levelObject.CurrentStateName != catchedState && levelObject.CurrentStateName != catchedState2)
        {
            capsuleCollider.enabled = false;
        }
    }

    public bool IsCaught()
    {
        var stateName = levelObject.CurrentStateName;
        return stateName == catchedState || stateName == catchedState2;
    }

    public bool IsTarget()
    {
        return !isNotTarget;
    }

    public bool IsFree()
    {
        var stateName = levelObject.CurrentStateName;
        // Free means the current state is one of the listed states, the object is a target and it
        // is not caught.
        return states.Contains(stateName) && !isNotTarget && !IsCaught();
    }

    public void Catch()
    {
        // This instance is destroyed half a second later at the end of Catch; the ones created in
        // the branches below are kept.
        var trapInstance = Instantiate(trap, transform.position, Quaternion.identity, transform);
        // Only RunToTask, RunToBase and Idle switch to the first caught state; in other states
        // only the collider and task cancelling apply.
        if (levelObject.CurrentStateName == "RunToTask")
        {
            levelObject.CurrentStateName = catchedState;
            Instantiate(trap, transform.position, Quaternion.identity, transform);
        }
        else if (levelObject.CurrentStateName == "RunToBase")
        {
            levelObject.CurrentStateName = catchedState;
            Instantiate(trap, transform.position, Quaternion.identity, transform);
        }
        else if (levelObject.CurrentStateName == "Idle")
        {
            levelObject.CurrentStateName = catchedState;
            Instantiate(trap, transform.position, Quaternion.identity, transform);
        }
        capsuleCollider.enabled = true;

        var worker = this.gameObject.GetComponent<WorkerComponent>();
        if(levelObject)
        {
            var task = worker.CurrentTask;
            // Every work component in the scene is checked, and its task is cancelled when it is
            // the worker's current task or has this worker among its workers.
            foreach(var work in GameObject.FindObjectsOfType<Belmera.Game.LevelObject.Components.Work.WorkComponent>())
            {
                if((task != null && work.CurrentTask == task) || (work.CurrentTask != null && work.CurrentTask.Workers.Contains(worker)))
                    SceneSingleton<Belmera.Game.TaskManagement.TaskManager>.Instance.CancelTask(work.CurrentTask);
                
            }
        }

        Destroy(trapInstance, 0.5f);

    }
}
