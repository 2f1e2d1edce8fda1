// Stand-in for Unity's UI (UnityEngine.UI), its event interfaces (UnityEngine.EventSystems),
// scene loading (UnityEngine.SceneManagement) and TextMeshPro's text (TMPro): the state the game
// sets and reads; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
        public bool preserveAspect;

        public void SetNativeSize()
        {
            if (sprite == null || rectTransform == null) return;
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, sprite.rect.width);
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, sprite.rect.height);
        }
    }

    public class Text : Graphic
    {
        public string text;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
    }

    public class Toggle : Selectable
    {
        public bool isOn;
    }

    public class Slider : Selectable
    {
        public float value;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position { get; set; }
    }

    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }

    public interface IDragHandler { void OnDrag(PointerEventData eventData); }

    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }

    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }

    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }

    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        internal static string _active = "";
        private static readonly List<(AsyncOperation operation, string name)> Loading = new List<(AsyncOperation, string)>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene { name = _active };

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var operation = new AsyncOperation();
            Loading.Add((operation, sceneName));
            return operation;
        }

        /// <summary>One frame of loading, one scene after another: progress grows to 0.9, then the
        /// old scene goes and the new one becomes active.</summary>
        internal static void Advance()
        {
            if (Loading.Count == 0) return;
            var (operation, name) = Loading[0];
            if (operation.progress < 0.9f)
            {
                operation.progress = Math.Min(0.9f, operation.progress + 0.3f);
                return;
            }
            foreach (var root in World.Objects.Where(g => g.transform.parent == null && !g._dontDestroy && !g._prefab).ToArray())
                World.DestroyNow(root);
            _active = name;
            Loading.RemoveAt(0);
            operation.progress = 1;
            operation.isDone = true;
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        }

        internal static void Reset(string scene)
        {
            _active = scene;
            Loading.Clear();
            sceneLoaded = null;
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text;

        public void SetText(string value) => text = value;
    }
}
