using Belmera.Utils.Singleton;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A text tooltip with an optional icon, placed at an anchor.
/// </summary>
public class Tooltip : SceneSingleton<Tooltip>
{
    [SerializeField] private TextMeshProUGUI _text;
    [SerializeField] private Image _icon;

    protected override void Init()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The last three arguments are accepted as the callers pass them; nothing tells what they
    /// mean, so they are not used.
    /// </summary>
    public void Show(Sprite icon, string text, Transform anchor, int reserved1, bool reserved2, int reserved3)
    {
        _text.text = text;
        if (_icon != null)
        {
            _icon.sprite = icon;
            _icon.gameObject.SetActive(icon != null);
        }
        transform.position = anchor.position;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
