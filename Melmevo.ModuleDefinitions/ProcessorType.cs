/*
 * Declares eight values, numbered 0 to 7 in declaration order since none is set explicitly.
 */
namespace Melmevo.ModuleDefinitions
{
    public enum ProcessorType
    {
        PC104,
        STR71x,
        ATMega128,
        ATMega256_1,
        CANBootloader,
        ARM9,
        STR91x,
        CAN128
    }
}
