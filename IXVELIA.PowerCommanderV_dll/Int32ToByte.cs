using System.Runtime.InteropServices;

namespace IXVELIA.PowerCommanderV_dll
{
    //Four bytes laid over one Int32, low byte first, to read the unit's signed 32-bit values.
    [StructLayout(LayoutKind.Explicit)]
    struct Int32ToByte
    {
        [FieldOffset(0)] public int Value;
        [FieldOffset(0)] public byte b0;
        [FieldOffset(1)] public byte b1;
        [FieldOffset(2)] public byte b2;
        [FieldOffset(3)] public byte b3;
    }
}
