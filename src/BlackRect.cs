using Belmera.Utils.Singleton;

/// <summary>
/// The dark overlay; hidden when the first window opens.
/// </summary>
public class BlackRect : SceneSingleton<BlackRect>
{
    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
