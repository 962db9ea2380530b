/*
 * Stand-in for the USB bus behind the Windows HID API: no USB device exists here. A unit is a
 * small stand-in device with its vendor and product id and its report lengths; it is handed every
 * output report the host writes, and queues the input reports it answers with. PlugIn and Unplug
 * put a unit on the bus and take it off; the file handles of this layer lead to the plugged units.
 */
using System;
using System.Collections.Generic;

namespace HID_Test_Application
{
    public abstract class HidUnit
    {
        private static readonly List<HidUnit> PluggedUnits = new List<HidUnit>();
        private static readonly Dictionary<int, HidUnit> Handles = new Dictionary<int, HidUnit>();
        private static int NextHandle = 1000;
        private static int NextUnitNumber;

        //Input reports answered but not read yet; the libraries write from timer threads and read
        //from thread-pool callbacks, so every use locks it.
        private readonly Queue<byte[]> InputReports = new Queue<byte[]>();
        private int NumberOfInputBuffers = 32;

        public short VendorID { get; private set; }
        public short ProductID { get; private set; }
        public int InputReportByteLength { get; private set; }
        public int OutputReportByteLength { get; private set; }
        public string DevicePathName { get; private set; }

        protected HidUnit(short vendorID, short productID, int inputReportByteLength, int outputReportByteLength)
        {
            VendorID = vendorID;
            ProductID = productID;
            InputReportByteLength = inputReportByteLength;
            OutputReportByteLength = outputReportByteLength;
            DevicePathName = string.Format(@"\\?\hid#vid_{0:x4}&pid_{1:x4}#{2}", vendorID, productID, ++NextUnitNumber);
        }

        //What the unit does with an output report; a control transfer comes with viaControlTransfer set.
        protected abstract void Receive(byte[] report, bool viaControlTransfer);

        //Queues an input report for the host; the oldest is dropped when the input buffers are full.
        protected void Answer(byte[] report)
        {
            lock (InputReports)
            {
                InputReports.Enqueue(report);
                while (InputReports.Count > NumberOfInputBuffers) InputReports.Dequeue();
            }
        }

        public static void PlugIn(HidUnit unit)
        {
            lock (PluggedUnits)
            {
                if (!PluggedUnits.Contains(unit)) PluggedUnits.Add(unit);
            }
        }

        public static void Unplug(HidUnit unit)
        {
            lock (PluggedUnits)
            {
                PluggedUnits.Remove(unit);
            }
        }

        internal static string[] PluggedPaths()
        {
            lock (PluggedUnits)
            {
                return PluggedUnits.ConvertAll(unit => unit.DevicePathName).ToArray();
            }
        }

        internal static int Open(string devicePathName)
        {
            lock (PluggedUnits)
            {
                HidUnit unit = PluggedUnits.Find(u => u.DevicePathName == devicePathName);
                if (unit == null) return -1;
                Handles.Add(++NextHandle, unit);
                return NextHandle;
            }
        }

        internal static bool Close(int handle)
        {
            lock (PluggedUnits)
            {
                return Handles.Remove(handle);
            }
        }

        //The unit behind an open handle, or null when the handle is closed or the unit unplugged.
        internal static HidUnit At(int handle)
        {
            lock (PluggedUnits)
            {
                HidUnit unit;
                return Handles.TryGetValue(handle, out unit) && PluggedUnits.Contains(unit) ? unit : null;
            }
        }

        internal void Take(byte[] report, bool viaControlTransfer)
        {
            lock (this)
            {
                Receive((byte[])report.Clone(), viaControlTransfer);
            }
        }

        //Copies the queued input reports into buffer, whole and in order, as many as fit.
        internal int Read(byte[] buffer)
        {
            lock (InputReports)
            {
                int count = 0;
                while (InputReports.Count > 0 && (count + 1) * InputReportByteLength <= buffer.Length)
                {
                    byte[] report = InputReports.Dequeue();
                    Array.Copy(report, 0, buffer, count++ * InputReportByteLength, Math.Min(report.Length, InputReportByteLength));
                }
                return count;
            }
        }

        internal void Flush()
        {
            lock (InputReports)
            {
                InputReports.Clear();
            }
        }

        internal int InputBuffers
        {
            get { lock (InputReports) return NumberOfInputBuffers; }
            set { lock (InputReports) NumberOfInputBuffers = value; }
        }
    }
}
