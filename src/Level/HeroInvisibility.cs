/*
 * Makes a hero invisible through 2D trigger zones. While the hero is inside an "Invisibility"
 * zone, its renderers are hidden. Each "InvisibilityPoint" touch toggles a second mode: it sets
 * the NavGraphAgent to maxSpeed, shows a flashlight sprite in the resource icon, and saves the old
 * speed and icon so the next toggle restores them. The renderers are shown only when neither mode
 * is active. The resource icon is never touched by SetRenderersState.
 */
using Belmera.Game.NavGraph;
using UnityEngine;


using Level.Dialogs;
using Level.Tutorial;
namespace Level
{
    public class HeroInvisibility : MonoBehaviour
    {
        [SerializeField] private float maxSpeed = 10;
        [Header("Спрайт фонарика для невидимки")]
        [SerializeField] private Sprite flashLight;
        private Sprite resource;
        [SerializeField] private SpriteRenderer resourceIcon;
        private bool hasResource;
        
        /// <summary>
        /// Collected once in Awake, so renderers added to the hero later are not hidden.
        /// </summary>
        private Renderer[] _renderers;
        private bool _continuousInvisibility;
        private int _pointInvisibility;
        private bool isInvisible;
        /// <summary>
        /// Speed before the boost, restored when the toggle turns off.
        /// </summary>
        private float oldSpeed;
        private NavGraphAgent navGraphAgent;

        private void Awake()
        {
            _renderers = GetComponentsInChildren<Renderer>();
            navGraphAgent = GetComponent<NavGraphAgent>();
        }
        
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.CompareTag("Invisibility"))
            {
                SetRenderersState(false);
                _continuousInvisibility = true;
                return;
            }

            if (other.CompareTag("InvisibilityPoint"))
            {
                isInvisible = !isInvisible;
                SwitchSpeed(isInvisible);
                ShowIcon();
                // For example, touching a point while inside an Invisibility zone boosts the
                // speed, but the hero stays hidden.
                SetRenderersState(!isInvisible && !_continuousInvisibility);
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (_continuousInvisibility && other.CompareTag("Invisibility"))
            {
                _continuousInvisibility = false;
                // Leaving the zone shows the hero again only if the point toggle is off.
                SetRenderersState(!isInvisible);
            }
        }

        private void SetRenderersState(bool enabled)
        {
            foreach (var item in _renderers)
            {
                // The resource icon is excluded so that its visibility stays under ShowIcon's
                // control.
                if (item != resourceIcon) item.enabled = enabled;
            }
        }

        private void SwitchSpeed(bool isBoosted)
        {
            if (isBoosted)
            {
                oldSpeed = navGraphAgent.Speed;
                navGraphAgent.Speed = maxSpeed;
            }
            else
            {
                navGraphAgent.Speed = oldSpeed;
            }
        }
        
        private void ShowIcon()
        {
            if (isInvisible)
            {
                // The icon's current sprite and enabled flag are saved before the flashlight
                // replaces them, so toggling off restores whatever the hero was carrying.
                hasResource = resourceIcon.enabled;
                resource = resourceIcon.sprite;
                resourceIcon.sprite = flashLight;
                resourceIcon.enabled = true;
            }
            else
            {
                resourceIcon.sprite = resource;
                resourceIcon.enabled = hasResource;
            }
        }
        
    }
}
