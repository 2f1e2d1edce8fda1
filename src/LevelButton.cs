/*
 * A map button for one level scene. LoadLevel switches to that scene. On level-unlock
 * notifications the button runs the base handling and becomes interactable when ActiveAfterLevel
 * names its own scene. For a completed level it also shows the star sprite that matches the result
 * saved in the profile.
 */
using Belmera.Utils.Pooling;
using Belmera.Common.Events;
using Belmera.Common.Profiles;
using Belmera.Common.SceneManagement;
using Belmera.Game.Level;
using Belmera.Game.Resources;
using Belmera.Utils.Extensions;
using Profile;
using Belmera.Utils.Singleton;
using UnityEngine;
using UnityEngine.UI;
using Map;

public class LevelButton : LevelCheck
{
    [SerializeField]
    private string _levelScene;
    [SerializeField]
    private Sprite _stars0Sprite;
    [SerializeField]
    private Sprite _stars1Sprite;
    [SerializeField]
    private Sprite _stars2Sprite;
    [SerializeField]
    private Sprite _stars3Sprite;

    public string LevelScene => _levelScene;

    public void LoadLevel()
    {
        SceneSwitcher.Instance.SwitchScene(_levelScene);
    }

    protected override void OnLevelUnlock(LevelUnlockEvent levelUnlockEvent = null)
    {
        // An inactive button skips the whole update, including the base handling.
        if (!isActiveAndEnabled)
        {
            return;
        }
        
        base.OnLevelUnlock(levelUnlockEvent);
        
        if (ActiveAfterLevel == _levelScene)
        {
            Button.interactable = true;
        }

        var levelResult = SceneSingleton<ProfileManager>.Instance.GetActiveProfile<CountryHeroesPlayerProfile>().GetLevelResult(_levelScene);
        // A level that is not complete keeps its current sprite.
        if (levelResult.Complete)
        {
            var image = GetComponent<Image>();
            // Three or more stars show stars3, so a count of 5 also maps there. A count of 2 shows
            // stars2, 1 shows stars1 and 0 shows stars0.
            if (levelResult.StarsCount > 2)
            {
                image.sprite = _stars3Sprite;
            } else if (levelResult.StarsCount > 1)
            {
                image.sprite = _stars2Sprite;
            } else if (levelResult.StarsCount > 0)
            {
                image.sprite = _stars1Sprite;
            }
            else
            {
                image.sprite = _stars0Sprite;
            }
        }
    }
}
