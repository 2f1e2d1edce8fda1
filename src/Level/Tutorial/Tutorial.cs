using Belmera.Game.Level;

namespace Level.Tutorial
{
    /// <summary>
    /// A tutorial condition of a level config.
    /// </summary>
    public class Tutorial : LevelGoal
    {
    }
}
