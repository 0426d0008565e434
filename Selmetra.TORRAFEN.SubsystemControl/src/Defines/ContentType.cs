/*
 * Codes 0 to 3. Complete (3) equals HeaderOnly | ValueOnly numerically, although the enum has no
 * Flags attribute.
 */
namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    public enum ContentType
    {
        Empty = 0,
        HeaderOnly = 1,
        ValueOnly = 2,
        Complete = 3
    }
}
