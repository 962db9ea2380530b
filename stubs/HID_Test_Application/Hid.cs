/*
 * Stand-in for the Windows HID API wrapper's Hid class: its members move whole reports between the
 * caller and the plugged stand-in unit (HidUnit) that a handle leads to, in place of hid.dll and
 * the overlapped ReadFile and WriteFile of kernel32.
 */
namespace HID_Test_Application
{
    public class Hid
    {
        public struct HIDD_ATTRIBUTES
        {
            public int Size;
            public short VendorID;
            public short ProductID;
        }

        public struct HIDP_CAPS
        {
            public int InputReportByteLength;
            public int OutputReportByteLength;
        }

        public HIDD_ATTRIBUTES DeviceAttributes;
        public HIDP_CAPS Capabilities;

        public HIDP_CAPS GetDeviceCapabilities(int hidHandle)
        {
            HIDP_CAPS capabilities = new HIDP_CAPS();
            HidUnit unit = HidUnit.At(hidHandle);
            if (unit != null)
            {
                capabilities.InputReportByteLength = unit.InputReportByteLength;
                capabilities.OutputReportByteLength = unit.OutputReportByteLength;
            }
            return capabilities;
        }

        public string GetHIDUsage(HIDP_CAPS capabilities)
        {
            //The stand-in units are vendor-defined devices, never a system mouse or keyboard.
            return "vendor-defined device";
        }

        //Drops the input reports that have not been read.
        public bool FlushQueue(int readHandle)
        {
            HidUnit unit = HidUnit.At(readHandle);
            if (unit != null) unit.Flush();
            return unit != null;
        }

        public bool SetNumberOfInputBuffers(int hidHandle, int numberOfInputBuffers)
        {
            HidUnit unit = HidUnit.At(hidHandle);
            if (unit != null) unit.InputBuffers = numberOfInputBuffers;
            return unit != null;
        }

        public bool GetNumberOfInputBuffers(int hidHandle, ref int numberOfInputBuffers)
        {
            HidUnit unit = HidUnit.At(hidHandle);
            if (unit != null) numberOfInputBuffers = unit.InputBuffers;
            return unit != null;
        }

        public class InputReport
        {
            //Copies the input reports the unit has queued into readBuffer; success when at least one came.
            public void Read(int readHandle, int hidHandle, int writeHandle, ref bool myDeviceDetected, ref byte[] readBuffer, ref bool success)
            {
                HidUnit unit = HidUnit.At(readHandle);
                myDeviceDetected = unit != null;
                success = unit != null && unit.Read(readBuffer) > 0;
            }
        }

        public class OutputReport
        {
            public bool Write(byte[] reportBuffer, int writeHandle)
            {
                HidUnit unit = HidUnit.At(writeHandle);
                if (unit != null) unit.Take(reportBuffer, false);
                return unit != null;
            }
        }

        public class OutputReportViaControlTransfer
        {
            public bool Write(byte[] reportBuffer, int writeHandle)
            {
                HidUnit unit = HidUnit.At(writeHandle);
                if (unit != null) unit.Take(reportBuffer, true);
                return unit != null;
            }
        }
    }
}
