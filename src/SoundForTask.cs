/*
 * Plays one sound when the task queue reports the chosen event subtype, queued by default, for the
 * configured task. It listens on the scene event manager only while enabled, and other tasks and
 * subtypes are ignored.
 */
using Belmera.Common.Audio;
using Belmera.Common.Events;
using Belmera.Game.LevelObject.Components.AudioComponent;
using Belmera.Game.TaskManagement;
using Belmera.Utils.Singleton;
using UnityEngine;

public class SoundForTask : MonoBehaviour
{
    [SerializeField] Task task;
    [SerializeField] TaskManagerEventType eventType = TaskManagerEventType.TaskInQueued;
    [SerializeField] AudioData audioData;

    private void OnEnable()
    {
        SceneSingleton<EventManager>.Instance.AddEventListener<TaskInQueueEvent>(OnTaskEvent);
    }

    private void OnTaskEvent(TaskInQueueEvent obj)
    {
        if(obj.EventSubtype == eventType && obj.Target.Task == task)
        {
            // The audio manager gets no source object here, only the audio data.
            SceneSingleton<AudioManager>.Instance.PlaySound(null, audioData);
        }
    }

    private void OnDisable()
    {
        SceneSingleton<EventManager>.Instance?.RemoveEventListener<TaskInQueueEvent>(OnTaskEvent);
    }
}
