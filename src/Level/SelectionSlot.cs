using TMPro;
using UnityEngine;

namespace Level
{
    /// <summary>
    /// A hero slot of the selection window, showing when its hero arrives.
    /// </summary>
    public class SelectionSlot : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _time;

        /// <summary>
        /// A negative time hides the slot.
        /// </summary>
        public void SetArrivalTime(float seconds)
        {
            gameObject.SetActive(seconds >= 0);
            if (seconds >= 0)
            {
                _time.text = $"{(int)seconds / 60}:{(int)seconds % 60:00}";
            }
        }
    }
}
