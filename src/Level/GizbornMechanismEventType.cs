/*
 * Three values, numbered 0 to 2 in the order declared.
 */
namespace Level
{
    public enum GizbornMechanismEventType
    {
        Processing,
        Update,
        Fire
    }
}
