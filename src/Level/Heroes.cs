namespace Level
{
    /// <summary>
    /// The heroes, in the order of the walkthrough's head sprites.
    /// </summary>
    public enum Heroes
    {
        Hero1,
        Hero2,
        Hero3,
        Hero4,
        Hero5
    }
}
