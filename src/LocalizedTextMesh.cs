/*
 * Fills the sibling TextMeshProUGUI with the localized string for a key, each time it is enabled
 * or when UpdateTextInEditor is called. During play it uses the scene's LocalizationManager;
 * outside play mode it uses the static editor lookup.
 */
using Belmera.Common.Localization;
using Belmera.Utils.Singleton;
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class LocalizedTextMesh : MonoBehaviour
{
    [SerializeField]
    [LocalizationKey]
    private string _localizationKey;
    private void UpdateText()
    {
        var textMesh = gameObject.GetComponent<TextMeshProUGUI>();
        // An empty key, or an empty result below, clears the text.
        if (string.IsNullOrEmpty(_localizationKey))
        {
            textMesh.text = "";
            return;
        }

        var text = Application.isPlaying ? SceneSingleton<LocalizationManager>.Instance.GetString(_localizationKey) : LocalizationManager.GetStringInEditor(_localizationKey);
        if (text != "")
        {
            textMesh.text = text;
            if (textMesh.text != null) {
                // Turns literal backslash-n sequences in the stored string into real line breaks.
                textMesh.text = textMesh.text.Replace("\\n","\n");
            }
        }
        else
        {
            textMesh.text = "";
        }
    }

    private void OnEnable()
    {
        UpdateText();
    }

    public void UpdateTextInEditor()
    {
        UpdateText();
    }
}
