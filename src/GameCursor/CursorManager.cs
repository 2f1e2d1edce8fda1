using Belmera.Common.Profiles;
using Belmera.Utils.Singleton;
using Profile;
using UnityEngine;

namespace GameCursor
{
    /// <summary>
    /// Shows the game's cursor, or the system one when the profile asks for it.
    /// </summary>
    public class CursorManager : SceneSingleton<CursorManager>
    {
        [SerializeField] private Texture2D _cursorTexture;

        private void Start()
        {
            UpdateSystemCursor();
        }

        public void UpdateSystemCursor()
        {
            var systemCursor = ProfileManager.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().SystemCursor;
            Cursor.SetCursor(systemCursor ? null : _cursorTexture, Vector2.zero, CursorMode.Auto);
        }
    }
}
