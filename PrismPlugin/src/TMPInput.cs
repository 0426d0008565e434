/*
 * Numbers six inputs from 0 to 5, with INPUT_A as the default value.
 */
namespace PrismPlugin
{
    public enum TMPInput
    {
        INPUT_A = 0,
        INPUT_B = 1,
        INPUT_REF1 = 2,
        INPUT_REF2 = 3,
        INPUT_EXT = 4,
        NO_INPUT = 5,
    }
}
