/*
 * Shows the level's dialogs one at a time, at most once each. While none is open, Update takes the
 * first config entry that is a Dialog, has not been shown and whose goal holds. It records that
 * entry, fills the text and opens the panel. Close empties the slot and hides the panel, so the
 * next waiting dialog can open on a later frame.
 */
using System.Collections.Generic;
using System.Linq;
using Belmera.Common.Localization;
using Belmera.Utils.Singleton;
using TMPro;
using UnityEngine;

namespace Level.Dialogs
{
    /// <summary>
    /// Shows the level's dialogs one at a time in its panel, each once its goal holds; the panel's
    /// button closes it.
    /// </summary>
    public class DialogsUI : MonoBehaviour
    {
        [SerializeField] private GameObject _panel;
        [SerializeField] private TextMeshProUGUI _text;

        private readonly List<Dialog> _shown = new List<Dialog>();
        private Dialog _open;

        private IEnumerable<Dialog> Waiting
        {
            get
            {
                var level = SceneSingleton<Belmera.Game.Level.Level>.Instance;
                // OfType skips conditions that are not Dialogs. The filter runs again on each
                // read, so goals met later are picked up, in config order.
                return level.LevelConfig.Dialogs.OfType<Dialog>().Where(dialog => !_shown.Contains(dialog) && dialog.IsFulfilled(level));
            }
        }

        private void Update()
        {
            if (_open != null)
            {
                return;
            }
            _open = Waiting.FirstOrDefault();
            if (_open == null)
            {
                return;
            }
            // Recorded as shown when it opens, so it is never picked again, even after Close.
            _shown.Add(_open);
            _text.text = LocalizationManager.Instance.GetString(_open.TextKey);
            _panel.SetActive(true);
        }

        public void Close()
        {
            _open = null;
            _panel.SetActive(false);
        }

        public bool IsAllDialogsShown()
        {
            // A dialog whose goal does not hold yet is not waiting, so this can be true while such
            // dialogs remain.
            return _open == null && !Waiting.Any();
        }
    }
}
