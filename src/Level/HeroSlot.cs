/*
 * A hero icon in the selection window that can be dragged, clicked and hovered. Dragging moves its
 * RectTransform by the pointer's movement. Releasing hands the icon to
 * HeroesSelection.DropHeroSlot, which places it by position, while a click uses the two-argument
 * overload, which places it in the first free slot or takes it out of its slot. Hovering shows the
 * hero's bonus tooltip except while dragging.
 */
using Belmera.Utils.Singleton;
using UnityEngine;
using UnityEngine.EventSystems;


using Level.Dialogs;
using Level.Tutorial;
namespace Level
{
    public class HeroSlot : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField] private HeroesSelection _heroesSelection;
        
        private Vector2 _lastMousePosition;
        /// <summary>
        /// Set for the duration of a drag so that pointer-enter does not pop up a tooltip.
        /// </summary>
        private bool _isDragging;

        public void OnBeginDrag(PointerEventData eventData)
        {
            _isDragging = true;
            SceneSingleton<Tooltip>.Instance.Hide();
            _lastMousePosition = eventData.position;
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Moving the icon last among its siblings draws it above the other icons while it is
            // dragged.
            transform.SetAsLastSibling();
            var currentMousePosition = eventData.position;
            // The position moves by the pointer's change since the last event; from (100,50) to
            // (110,45), the icon moves by (10,-5).
            var diff = currentMousePosition - _lastMousePosition;
            
            var rectTransform = GetComponent<RectTransform>();
            var pos = rectTransform.position;

            pos += new Vector3(diff.x, diff.y, 0);
            rectTransform.position = pos;
        
            // Stored so the next drag event applies only the new movement.
            _lastMousePosition = currentMousePosition;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            _isDragging = false;
            _heroesSelection.DropHeroSlot(gameObject);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _heroesSelection.DropHeroSlot(gameObject, true);
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_isDragging)
            {
                return;
            }
            _heroesSelection.ShowTooltip(gameObject);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            SceneSingleton<Tooltip>.Instance.Hide();
        }
    }
}
