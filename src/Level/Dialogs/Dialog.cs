using Belmera.Common.Localization;
using Belmera.Game.Level;
using UnityEngine;

namespace Level.Dialogs
{
    /// <summary>
    /// A level dialog: its text is shown once its goal holds.
    /// </summary>
    public class Dialog : LevelGoal
    {
        [SerializeField, LocalizationKey] private string _textKey;

        public string TextKey => _textKey;
    }
}
