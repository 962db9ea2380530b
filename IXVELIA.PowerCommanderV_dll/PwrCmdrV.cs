/*
 * Finds one USB HID device by its vendor and product ID and exchanges hex command reports with it,
 * decoding the answers into the shared PwrCmdrVvalues object. StartCommunication locates the
 * device, sends four setup queries in a fixed order and starts a timer that polls with "05 00"
 * every 100 ms. ReadTable, ReadNotes, SendTable and SendNotes pause that timer, run their own
 * exchanges and then restart it. Each exchange takes the DeviceFree event, writes one report and
 * starts an asynchronous read. The read's callback decodes the reply under the command name
 * captured when the exchange began, then frees the device. Callers that need a decoded result poll
 * TransferBussy, which the decoder clears.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace IXVELIA.PowerCommanderV_dll
{
    /// <summary>
    /// Holds the device handles, the polling timer and the decode state. Public methods block the
    /// calling thread with sleeps and polling waits, while timer ticks and read callbacks run on
    /// thread-pool threads.
    /// </summary>
    public class PwrCmdrV
    {
        //Commands sent cyclically to the device.
        private string[] Commands = new string[] { "05 00" };
        /// <summary>
        /// Index of the next Commands entry that ServiceWriteTimer sends. It wraps to 0 after the
        /// last entry, so with one entry every tick sends "05 00".
        /// </summary>
        private int CommandPointer;
        /// <summary>
        /// Period in ms of the polling timer. ReadNotes and ReadTable also sleep this long after
        /// disposing the timer, because Timer.Dispose does not wait for a tick that is already
        /// running.
        /// </summary>
        private const int WriteTimerInterval = 100;
        private PwrCmdrVvalues PCVvalues = new PwrCmdrVvalues();
        /// <summary>
        /// Set true by ReadTable and ReadNotes before they send, and cleared by AnalyseData on the
        /// read-callback thread. It is volatile so the callers' wait loops see the change. A notes
        /// answer with no matching report leaves it true, and the caller's loop then gives up after
        /// about one second.
        /// </summary>
        private volatile bool TransferBussy;
        //Taken by one exchange from its write to the end of its read.
        private AutoResetEvent DeviceFree = new AutoResetEvent(true);

        //Values used with the Windows file API.
        private const int INVALID_HANDLE_VALUE = -1;
        /// <summary>
        /// Compared with the int result of HidD_GetAttributes; zero means the attributes could not
        /// be read.
        /// </summary>
        private const int FALSE = 0;
        /// <summary>
        /// Access, sharing and creation flags passed to CreateFile in FindTheHid. Only the read
        /// handle is opened with FILE_FLAG_OVERLAPPED.
        /// </summary>
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint FILE_SHARE_WRITE = 0x00000002;
        private const int OPEN_EXISTING = 3;
        private const uint FILE_FLAG_OVERLAPPED = 0x40000000;

        //**************************************************
        //Local variables private to this module (class).

        //Handle to a device.
        int _HIDHandle;

        //**************************************************
        // Exclusive access to a device
        //------------------------
        // True to request exclusive access to a device.
        // False to request allow shared access.
        bool _ExclusiveAccess;

        //**************************************************
        //Use to display information about the device's capabilities.
        string HIDUsage;

        // Variables for a Hid and  Hid path.
        HID_Test_Application.Hid _MyHID = new HID_Test_Application.Hid();

        //Information about the device.
        //true if the device is attached, false if not.
        bool _MyDeviceDetected;

        //The device's pathname.
        string _MyDevicePathName;

        //**************************************************
        //Handles used in all exchanges with the device.
        int _ReadHandle;
        /// <summary>
        /// Both handles are set to INVALID_HANDLE_VALUE at the start of every search.
        /// ExchangeInputAndOutputReports only writes or reads when both are valid. The write handle
        /// stays invalid whenever the read handle could not be opened.
        /// </summary>
        int _WriteHandle;

        //**************************************************
        // Locates the device.
        HID_Test_Application.DeviceManagement _MyDeviceManagement = new HID_Test_Application.DeviceManagement();

        /// <summary>
        /// Name of the command whose answer the next exchange will decode.
        /// ExchangeInputAndOutputReports copies it on entry, so it must be set before each
        /// ReadAndWriteToDevice call. For table reads it holds "Get Table N" while the bytes sent
        /// are a raw hex string.
        /// </summary>
        private string LastCommand;
        /// <summary>
        /// Two hex bytes in the form "XX YY", taken from the answer to "Get Map Info Commande Code"
        /// and spliced into the "Get Map Info" request. It stays null until that answer has been
        /// decoded.
        /// </summary>
        private string CommandCode;
        /// <summary>
        /// Device address and value count of the table part being read. ReadTable sets both before
        /// each request. AnalyseData uses them to stop collecting values and to decide when to
        /// clear the target table.
        /// </summary>
        private int TablePosition;
        private int TableExpectedLenth;

        private TimerCallback ReadTimerCallBack;
        private System.Threading.Timer ReadTimer;

        /// <summary>
        /// Polling timer; null means communication is stopped. After ReadTable, ReadNotes,
        /// SendTable or SendNotes dispose it, the field still holds the disposed timer. Their
        /// non-null check therefore restarts polling only when it was running.
        /// </summary>
        private TimerCallback WriteTimerCallBack;
        private System.Threading.Timer WriteTimer;

        /// <summary>
        /// Number of input reports requested from the driver's buffer and read in one go. The read
        /// buffer is this many reports long, and AnalyseData walks exactly this many 65-byte
        /// slices.
        /// </summary>
        private int NumberOfInputReports = 15;

        //Delegate used with BeginInvoke and EndInvoke for the reads.
        private delegate void ReadInputReportDelegate(int readHandle, int hidHandle, int writeHandle, ref bool myDeviceDetected, ref Byte[] readBuffer, ref bool success);

        /// <summary>
        /// Searches for the device once at construction, so DevicePresent has a value before
        /// StartCommunication; no polling starts here.
        /// </summary>
        public PwrCmdrV()
        {
            FindTheHid();
            
            // The callbacks are created once. WriteTimerCallBack drives polling from
            // StartCommunication, while later restarts pass ServiceWriteTimer directly.
            ReadTimerCallBack = new TimerCallback(ServiceReadTimer);
            WriteTimerCallBack = new TimerCallback(ServiceWriteTimer);
        }

        /// <summary>
        /// Result of the last search. Each completed read also updates it through EndInvoke's ref
        /// parameter.
        /// </summary>
        public bool DevicePresent
        {
            get { return (_MyDeviceDetected); }
        }

        /// <summary>
        /// The same object is updated in place by the read callbacks, so its values can change
        /// between two reads by the caller.
        /// </summary>
        public PwrCmdrVvalues PCV_Values
        {
            get { return (PCVvalues); }
        }

        /// <summary>
        /// Returns false when the device is not found and leaves any running polling alone.
        /// Otherwise it restarts from a clean state and returns true once polling is scheduled.
        /// </summary>
        public bool StartCommunication()
        {
            FindTheHid();
            
            if (DevicePresent)
            {
                //A second start leaves no earlier polling behind.
                StopCommunication();
                // Asks the driver to keep NumberOfInputReports input reports, so that one read can
                // collect an answer spread over several reports.
                SetInputReportBufferSize(false);

                // The order matters: the "Get Map Info" request is built from CommandCode, which
                // only the answer to this first query sets. Each exchange waits for DeviceFree,
                // which the previous read callback releases only after decoding. The code is
                // therefore in place before the next request is built.
                LastCommand = "Get Map Info Commande Code";
                ReadAndWriteToDevice(false, LastCommand);
                // Each call returns once the read has started, not once it has been decoded; the
                // 50 ms pauses space the requests out.
                System.Threading.Thread.Sleep(50);

                LastCommand = "Get Map Info";
                ReadAndWriteToDevice(false, LastCommand);
                System.Threading.Thread.Sleep(50);
                
                // The answer to "Get Map Type" sets MapVersion, and the answer to "Get Serial"
                // sets serialNumber.
                LastCommand = "Get Map Type";
                ReadAndWriteToDevice(false, LastCommand);
                System.Threading.Thread.Sleep(50);

                LastCommand = "Get Serial";
                ReadAndWriteToDevice(false, LastCommand);
                System.Threading.Thread.Sleep(50);

                // With a due time of 0, the first "05 00" poll runs at once and then every
                // WriteTimerInterval ms on a thread-pool thread.
                WriteTimer = new System.Threading.Timer(WriteTimerCallBack, null, 0, WriteTimerInterval);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Dispose does not wait for a tick already running, so one last poll exchange may still
        /// complete after this returns.
        /// </summary>
        public void StopCommunication()
        {
            if (WriteTimer != null) WriteTimer.Dispose();
            //Reads and sends restart no polling after this.
            WriteTimer = null;
        }

        /// <summary>
        /// Version of the assembly that contains this class, formatted as
        /// Major.Minor.Build.Revision.
        /// </summary>
        public string DLLversion
        {
            get { return (System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()); }
        }

        /// <summary>
        /// Pauses polling, requests the notes block and blocks the caller until the answer is
        /// decoded or about one second passes. On timeout it returns whatever Notes already held.
        /// </summary>
        public string ReadNotes()
        {
            if (WriteTimer != null) WriteTimer.Dispose();
            System.Threading.Thread.Sleep(WriteTimerInterval);

            LastCommand = "Get Notes";
            // Raised before sending, so the wait below cannot miss a fast answer.
            TransferBussy = true;
            ReadAndWriteToDevice(false, LastCommand);
            //The answer is analysed on another thread: wait for it, as ReadTable does.
            for (int wait = 0; TransferBussy == true && wait < 200; wait++) { System.Threading.Thread.Sleep(5); }

            // Restarts polling with a 350 ms delay and then every WriteTimerInterval ms, but only
            // if communication was started and not stopped.
            if (WriteTimer != null) WriteTimer = new System.Threading.Timer(ServiceWriteTimer, null, 350, WriteTimerInterval);

            return (PCV_Values.Notes);
        }

        /// <summary>
        /// Reads one of four tables of MapRows * 10 values each, stored back to back in the device,
        /// in parts of at most 256 values. For example, MapRows 30 gives TableLength 300 and two
        /// parts, 256 values then 44. For table 2 those parts start at device addresses 300 and
        /// 556. MapRows must already be set by the map-info query.
        /// </summary>
        public void ReadTable(int TableNumber)
        {
            int TableLength = PCV_Values.MapRows * 10;
            // One part more than the number of whole 256-value blocks, so 300 gives 1 + 1 = 2
            // parts. When TableLength is a multiple of 256, for example 1280 for MapRows 128, the
            // last of the 6 parts asks for 0 values.
            int NumberOfReadOperation = (TableLength / 256) + 1;
            int tablepos = 0;
            int ReadLength = 256;
            if (WriteTimer != null) WriteTimer.Dispose();
            System.Threading.Thread.Sleep(WriteTimerInterval);

            //Calc start adress in device table.
            switch(TableNumber)
            {
                case 1:
                    tablepos=0;
                    LastCommand="Get Table 1";
                    break;
                case 2:
                    tablepos=TableLength;
                    LastCommand="Get Table 2";
                    break;
                case 3:
                    tablepos=2*TableLength;
                    LastCommand="Get Table 3";
                    break;
                case 4:
                    tablepos=3*TableLength;
                    LastCommand="Get Table 4";
                    break;
                // Any table number other than 1 to 4 reads table 1 from address 0.
                default:
                    tablepos=0;
                    LastCommand="Get Table 1";
                    break;
            }

            for (int j = 0; j < NumberOfReadOperation; j++)
            {
                TransferBussy = true;
                
                if (j == NumberOfReadOperation - 1)
                {
                    // Only the last part is shorter, for example 300 - 256 = 44 values.
                    ReadLength = TableLength - (j * 256);
                }
                // Position and length go in as little-endian byte pairs from IntToHexString, so
                // 556 becomes "2C 02". The string matches no named case, so
                // ExchangeInputAndOutputReports sends it unchanged and waits 85 ms before reading.
                // The answer is then decoded under LastCommand.
                string CommandString = @"16 1C 00 00 03 00 0A 00 " + IntToHexString(tablepos) + " 00 00 " + IntToHexString(ReadLength);
                CommandString += " 61 64 14 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00";

                // Published before sending because AnalyseData reads these fields on the callback
                // thread. tablepos then moves on by 256 for the next part.
                TablePosition = tablepos;
                TableExpectedLenth = ReadLength;
                tablepos += 256;
                
                ReadAndWriteToDevice(false, CommandString);

                //A part whose answer does not come within a second is given up.
                for (int wait = 0; TransferBussy == true && wait < 200; wait++) { System.Threading.Thread.Sleep(5); }
            }

            // A pause after the last part; polling then resumes 350 ms later if it was running.
            System.Threading.Thread.Sleep(WriteTimerInterval);
            if (WriteTimer != null) WriteTimer = new System.Threading.Timer(ServiceWriteTimer, null, 350, WriteTimerInterval);
        }

        //*************************************************
        private void ExchangeInputAndOutputReports(bool writeOnly, string commandString, bool UseControlTransfer)
        // Write an Output report to the device and read the answer.
        {
            //What this exchange reads is analysed under the command it was started for.
            string command = LastCommand;
            //One exchange at a time on the device: the read's callback frees it.
            bool readPending = false;
            // Blocks until the previous exchange's read callback, or an exchange that read
            // nothing, calls Set. The event starts signalled, so the first exchange runs at once.
            // The command name was copied before this wait, so a caller that changes LastCommand
            // afterwards does not affect this exchange.
            DeviceFree.WaitOne();
            // Any exception while building the report, writing or starting the read is swallowed
            // below. The device is then freed at the end.
            try
            {
                string Data;
                bool Success = false;

                // Don't attempt to exchange reports if valid handles aren't available
                // (as for a mouse or keyboard under W2k/XP.
                if ((_ReadHandle != INVALID_HANDLE_VALUE) & (_WriteHandle != INVALID_HANDLE_VALUE))
                {
                    // Delay between the write and the start of the read: 85 ms for table-read
                    // requests, which begin with 16 1C, and 50 ms for all others.
                    int WaitTime = 50;
                    if (commandString.StartsWith("16 1C"))
                    {
                        WaitTime = 85;
                    }

                    // Don't attempt to send an Output report if the HID has no Output report.
                    if (_MyHID.Capabilities.OutputReportByteLength > 0)
                    {
                        //Keep den buffer small at the moment.
                        if (PCVvalues.Diagnostics.Length > 80000)
                        {
                            // The log is cleared rather than trimmed, so a reader sees it restart
                            // from empty once it passes 80000 characters.
                            PCVvalues.Diagnostics = string.Empty;
                        }

                        // Byte 0 stays 0 as the report ID, and the command bytes fill from index
                        // 1. A command may therefore hold at most OutputReportByteLength - 1
                        // bytes. A longer one raises an index exception, which the catch swallows,
                        // and nothing is written.
                        Byte[] outputReportBuffer = new Byte[_MyHID.Capabilities.OutputReportByteLength];
                        
                        string commandString2 = string.Empty;
                        string[] DataBytes;
                        int DataValue;

                        // Named commands are replaced by fixed byte strings, and any other string,
                        // such as the raw table and notes requests, is sent as it stands.
                        // AnalyseData later matches bytes 1 and 2 of the answer against the first
                        // two bytes of the request, for example B0 1A for "05 00".
                        switch (commandString)
                        {
                            case "05 00":
                            commandString2 = "B0 1A 00 00 05 00 12 00 C3 1C C5 1D 1F 2A 3A 4A 5A 2E 3E 4E 5E E0 00 00 1C 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00";
                            break;

                            case "Get Serial":
                            commandString2 = "3C 48 00 00 06 00 0A 00 10 61 00 00 10 00 72 6C 14 00 00 5C 5C 3F 5C 68 69 64 23 76 69 64 5F 31 30 62 36 26 70 69 64 5F 30 35 30 32 23 36 26 35 34 31 65 34 32 32 26 30 26 30 30 30 30 23 7B 34";
                            break;

                            case "Get Map Type":
                            commandString2 = "50 05 00 00 06 00 0A 00 00 00 02 00 18 00 72 6C 14 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00";
                            break;

                            case "Get Map Info Commande Code":
                            commandString2 = "D7 61 00 00 03 00 0A 00 08 60 00 00 50 00 2F 01 14 00 65 1C 00 00 00 1F 00 00 00 00 00 00 00 0C 00 00 00 30 39 30 36 30 31 30 30 31 33 36 32 38 00 00 00 2B 00 00 00 00 00 00 00 1B 00 00 00 53";

                            break;

                            case "Get Map Info":
                            commandString2 = "D1 7A 00 00 03 00 0A 00 1C 61 00 00 C4 00 2F 01 14 00 65 1C 00 00 00 1F 00 00 00 00 00 00 00 0C 00 00 00 30 39 30 36 30 31 30 30 31 33 36 32 38 00 00 00 2B 00 00 00 00 00 00 00 1B 00 00 00 53";
                                // Each byte takes three characters, so index 24 is where the ninth
                                // byte starts. Remove(24, 5) drops the ninth and tenth bytes, and
                                // the five-character CommandCode puts two bytes back. If
                                // CommandCode is still null, Insert throws, the catch swallows it
                                // and this request is not sent.
                                commandString2 = commandString2.Remove(24, 5);
                                commandString2 = commandString2.Insert(24, CommandCode);
                                break;

                            case "Get Notes":
                            commandString2 = "9D 37 00 00 03 00 0A 00 00 78 00 00 00 01 37 01 14 00 00 00 00 00 00 00 00 00 00 00 00 00 00 01 00 00 00 03 1F 4A 00 94 F4 36 01 D8 29 35 01 00 00 00 00 00 00 00 20 00 00 00 00 2C 3F 37 01 2C";
                                break;

                            default:
                                commandString2 = commandString;
                                break;
                        }

                        // Tokens are parsed as base-16, so one-digit tokens such as "5", produced
                        // by SendNotes and SendTable, are accepted as well as two-digit ones.
                        DataBytes = commandString2.Split(' ');
                        for (int i = 0; i < DataBytes.Length; i++)
                        {
                            DataValue = Convert.ToInt32(DataBytes[i], 16);
                            outputReportBuffer[i + 1] = (byte)DataValue;
                        }

                        // ReadAndWriteToDevice always passes false, so writes go through
                        // OutputReport.Write below. In the control-transfer branch the first six
                        // bytes would be overwritten with fixed values.
                        if (UseControlTransfer)
                        {
                            outputReportBuffer[0] = 0x00;
                            outputReportBuffer[1] = 0x00;
                            outputReportBuffer[2] = 0xE1;
                            outputReportBuffer[3] = 0x00;
                            outputReportBuffer[4] = 0x00;
                            outputReportBuffer[5] = 0x03;

                            HID_Test_Application.Hid.OutputReportViaControlTransfer MyOutputReportViaControlTransfer = new HID_Test_Application.Hid.OutputReportViaControlTransfer();
                            Success = MyOutputReportViaControlTransfer.Write(outputReportBuffer, _WriteHandle);
                        }
                        else
                        {
                            HID_Test_Application.Hid.OutputReport MyOutputReport = new HID_Test_Application.Hid.OutputReport();
                            
                            // The read handle's queue is flushed before writing; only the write's
                            // result is kept in Success.
                            Success = _MyHID.FlushQueue(_ReadHandle);
                            Success = MyOutputReport.Write(outputReportBuffer, _WriteHandle);
                        }

                        if (Success == true)
                        {
                            PCVvalues.Diagnostics += "An Output report has been written.\r\n";
                            PCVvalues.Diagnostics += "Output Report Data:\r\n";

                            Data = string.Empty;

                            // Dumps bytes 1 onward as two lowercase hex digits each, padding
                            // single digits by hand, so 0x0A becomes "0a".
                            for (int i = 1; i < outputReportBuffer.Length; i++)
                            {
                                if (outputReportBuffer[i].ToString("x").Length < 2)
                                {
                                    Data = Data + "0" + outputReportBuffer[i].ToString("x");
                                }
                                else
                                {
                                    Data = Data + outputReportBuffer[i].ToString("x");
                                }
                                Data = Data + " ";
                            }

                            PCVvalues.Diagnostics = PCVvalues.Diagnostics + " " + Data;
                        }
                        else
                        {
                            PCVvalues.Diagnostics += "The attempt to write an Output report has failed.\r\n";
                        }

                        PCVvalues.Diagnostics += "\r\n";
                    }
                    else
                    {
                        PCVvalues.Diagnostics += "The HID doesn't have an Output report.\r\n";
                    }

                    // If writeOnly is True, don't attempt to read an Input report.
                    if (!(writeOnly))
                    {
                        // Gives the device time to answer before the read starts. The read itself
                        // runs asynchronously, and this method returns without waiting for it.
                        System.Threading.Thread.Sleep(WaitTime);
                        ReadInputReport(ref Success, command);
                        // A read was started only if the device has input reports. In that case
                        // the read's callback frees the device, so this exchange must not.
                        readPending = _MyHID.Capabilities.InputReportByteLength > 0;
                    }
                }
                else
                {
                    PCVvalues.Diagnostics += "Invalid handle. Device is probably a system mouse or keyboard.\r\n";
                    PCVvalues.Diagnostics += "No attempt to write an Output report or read an Input report was made.\r\n";
                }

            }   // end try

            catch (Exception)
            {
            }
            // The device is freed here when nothing was read: writeOnly was set, the handles were
            // invalid, there is no input report, or an exception stopped the exchange before a
            // read began.
            if (!readPending) DeviceFree.Set();
             
        }

        //*************************************************
        // Asynchronous read callback
        private void GetInputReportData(IAsyncResult ar, string command)
        {                                   
            Byte[] readBuffer = new Byte[0];
            bool Success = false;

            // Get really the delegate. Necessary to acces the parameter of invoke
            ReadInputReportDelegate dlgt = (ReadInputReportDelegate)ar.AsyncState;

            // Call delegate EndInvoke method to retrieve the result of asynchronous call.
            dlgt.EndInvoke(ref _MyDeviceDetected, ref readBuffer, ref Success, ar);

            // Only a completed, successful read is decoded; otherwise the buffer is dropped.
            // EndInvoke also copies back the ref device-detected flag passed to Read, which
            // updates DevicePresent.
            if (ar.IsCompleted & Success)
            {
                AnalyseData(readBuffer, command);
            }
            //The exchange is over.
            DeviceFree.Set();

        } // end of GetInputReportData  
        
        //*************************************************

        // Invokes ReadFile to get an Input report from the HID.
        // The method uses ReadFile's Overlapped feature, which causes ReadFile to return immediately
        // rather than waiting to either receive a report or to time out.
        private Byte[] ReadInputReport(ref bool Success, string command)
        {
            // Sized for NumberOfInputReports reports and prefilled with 0xFF. AnalyseData slices
            // the buffer in 65-byte steps, so the offsets only line up when InputReportByteLength
            // is 65.
            Byte[] readBuffer = new Byte[_MyHID.Capabilities.InputReportByteLength * NumberOfInputReports];
            for (int i = 0; i < readBuffer.Length; i++)
            {
                readBuffer[i] = 0xff;
            }

            // Don't attempt to send an Input report if the HID has no Input report.
            // (The HID spec requires all HIDs to have an interrupt in endpoint,
            // which suggests that all HIDs must support Input reports.)
            if (_MyHID.Capabilities.InputReportByteLength > 0)
            {
                HID_Test_Application.Hid.InputReport MyInputReport = new HID_Test_Application.Hid.InputReport();
                
                // BeginInvoke runs the read on a thread-pool thread. The lambda carries the
                // command name to the callback. The delegate itself is passed as AsyncState so the
                // callback can call EndInvoke on it.
                ReadInputReportDelegate MyReadInputReportDelegate = new ReadInputReportDelegate(MyInputReport.Read);
                MyReadInputReportDelegate.BeginInvoke(_ReadHandle, _HIDHandle, _WriteHandle, ref _MyDeviceDetected, ref readBuffer, ref Success, new AsyncCallback(ar => GetInputReportData(ar, command)), MyReadInputReportDelegate);
            }
            else
            {
                PCVvalues.Diagnostics += "No attempt to read an Input report was made.\r\n";
                PCVvalues.Diagnostics += "The HID doesn't have an Input report.\r\n";
            }

            // The caller gets this prefilled array; the data that is decoded arrives through
            // EndInvoke in GetInputReportData.
            return readBuffer;
        }

        //*************************************************
        // Uses a series of API calls to locate a HID-class device
        // by its Vendor ID and Product ID.

        // Returns True if the device is detected, False if not detected.
        private bool FindTheHid()
        {
            bool deviceFound = false;
            // Room for at most 128 device paths. The search loop ends at the first match or after
            // all 128 slots.
            string[] devicePathName = new string[128];
            Guid hidGuid;
            int memberIndex = 0;
            Int16 myProductID = 0;
            Int16 myVendorID = 0;
            Int32 Result = 0;

            HID_Test_Application.FileIOApiDeclarations.SECURITY_ATTRIBUTES Security;
            Security = new HID_Test_Application.FileIOApiDeclarations.SECURITY_ATTRIBUTES();
            
            bool lastDevice = false;

            try
            {
                hidGuid = Guid.Empty;
                _MyDeviceDetected = false;

                // The handles of an earlier search are closed before new ones are opened.
                HID_Test_Application.FileIOApiDeclarations.CloseHandle(_HIDHandle);
                HID_Test_Application.FileIOApiDeclarations.CloseHandle(_ReadHandle);
                HID_Test_Application.FileIOApiDeclarations.CloseHandle(_WriteHandle);
                // Marking all three handles invalid first means a failed search leaves no handle
                // that ExchangeInputAndOutputReports would use.
                _HIDHandle = _ReadHandle = _WriteHandle = INVALID_HANDLE_VALUE;

            // Values for the SECURITY_ATTRIBUTES structure:
                Security.lpSecurityDescriptor = 0;
                // bInheritHandle is set to 1, and nLength to the marshalled size of the structure,
                // as the Windows SECURITY_ATTRIBUTES layout expects.
                Security.bInheritHandle = Convert.ToInt32(true);
                Security.nLength = Marshal.SizeOf(Security);

                // Only a device with exactly this vendor and product ID pair is accepted.
                myVendorID = 0x10B6;
                myProductID = 0x0502;

                // Get the device's GUID: Guid is short for Globally Unique identifier.
                HID_Test_Application.HidApiDeclarations.HidD_GetHidGuid(ref hidGuid);

                // Fills devicePathName with the paths of present HID-class interfaces. A false
                // result means none was found, and the loop is skipped.
                deviceFound = _MyDeviceManagement.FindDeviceFromGuid(hidGuid, ref devicePathName);

                if (deviceFound == true)
                {
                    memberIndex = 0;

                    do     // find devices
                    {
                        // Open a handle to the device.
                        _HIDHandle = HID_Test_Application.FileIOApiDeclarations.CreateFile
                            (devicePathName[memberIndex],
                            0, // Don't specify read or write
                            FILE_SHARE_READ | FILE_SHARE_WRITE,
                            ref Security, OPEN_EXISTING,
                            0,
                            0);

                        // Each time you attempt to detect a device, you must close all open HID device handles.
                        // The driver returns an INVALID_HANDLE_VALUE error when a process attempts to open a device
                        // that is already open.
                        // To perform multiple HID operations on a device, open a device only once and save the handle.

                        if (_HIDHandle != INVALID_HANDLE_VALUE)
                        {
                            // The returned handle is valid, so get the Vendor ID and Product ID of the device.
                            _MyHID.DeviceAttributes.Size = Marshal.SizeOf(_MyHID.DeviceAttributes);
                            // Size must be set before HidD_GetAttributes fills the structure; a
                            // zero result means the call failed.
                            Result = HID_Test_Application.HidApiDeclarations.HidD_GetAttributes
                                (_HIDHandle,
                                ref _MyHID.DeviceAttributes);

                            // Is it the device we're looking for?
                            if (Result != FALSE)
                            {
                                // On a match the handle stays open as _HIDHandle for the
                                // capability queries. On a mismatch it is closed and the search
                                // continues with the next path.
                                if (((_MyHID.DeviceAttributes.VendorID == myVendorID) & (_MyHID.DeviceAttributes.ProductID == myProductID)))
                                {
                                    PCVvalues.Diagnostics += "Device detected:\r\n";
                                    PCVvalues.Diagnostics += "  Vendor ID = " + _MyHID.DeviceAttributes.VendorID.ToString("x") + "\r\n";
                                    PCVvalues.Diagnostics += "  Product ID = " + _MyHID.DeviceAttributes.ProductID.ToString("x") + "\r\n";

                                    // Device found.
                                    _MyDeviceDetected = true;

                                    // Save the DevicePathName for OpenRequestResultwrite
                                    _MyDevicePathName = devicePathName[memberIndex];
                                }
                                else
                                {
                                    // It's not a match, so close the handle.
                                    _MyDeviceDetected = false;
                                    Result = HID_Test_Application.FileIOApiDeclarations.CloseHandle(_HIDHandle);
                                }
                            }
                            else
                            {
                                // There was a problem in retrieving the information.
                                _MyDeviceDetected = false;
                                Result = HID_Test_Application.FileIOApiDeclarations.CloseHandle(_HIDHandle);
                            }
                        }

                        // Keep looking until we find the device or there are no devices left to examine.
                        memberIndex = memberIndex + 1;

                    }
                    while (!((_MyDeviceDetected == true) | (memberIndex == devicePathName.Length)));
                }

                if (_MyDeviceDetected == true)
                    // The device was detected.
                    // Learn more about the device.
                {
                    lastDevice = true;
                    // The capabilities give the report lengths that size every output buffer and
                    // input read later on.
                    _MyHID.Capabilities = _MyHID.GetDeviceCapabilities(_HIDHandle);

                    if (lastDevice == true)
                    {
                        HIDUsage = _MyHID.GetHIDUsage(_MyHID.Capabilities);

                        // Windows automatically limits device communications to one exclusive read/write handle pair for 
                        // each HID-class device in order to prevent interference with other communications.

                        // Get a handle for reading Input reports.
                        _ReadHandle = HID_Test_Application.FileIOApiDeclarations.CreateFile(_MyDevicePathName,
                            GENERIC_READ,
                            FILE_SHARE_READ | FILE_SHARE_WRITE,
                            ref Security,
                            OPEN_EXISTING,
                            FILE_FLAG_OVERLAPPED,
                            0);

                        // If no read handle can be opened, no write handle is opened either. The
                        // device then counts as detected, but every exchange is skipped as having
                        // invalid handles.
                        if (_ReadHandle == INVALID_HANDLE_VALUE)
                        {
                            // The device is a system mouse or keyboard.
                            _ExclusiveAccess = true;
                            PCVvalues.Diagnostics += "The device is a system " + HIDUsage + ".\r\n";
                            PCVvalues.Diagnostics += "W2K & XP obtain exclusive access to Input & Output reports for this device.\r\n";
                            PCVvalues.Diagnostics += "Applications can access feature reports only\r\n";
                        }
                        else
                        {
                            // Get a handle for writing Output reports.
                            _WriteHandle = HID_Test_Application.FileIOApiDeclarations.CreateFile(_MyDevicePathName,
                                GENERIC_WRITE,
                                FILE_SHARE_READ | FILE_SHARE_WRITE,
                                ref Security,
                                OPEN_EXISTING,
                                0,
                                0);
                        }

                        // Prepare to use overlapped I/O.
                        _MyHID.FlushQueue(_ReadHandle);

                    } // end if success
                } // end if detected
                else
                {
                    PCVvalues.Diagnostics += "Device not found.\r\n";
                }

            } // end try
            
            catch (Exception)
            {
            }
            // Returns the same flag it stores. An exception leaves the flag as it stood when the
            // exception occurred.
            return _MyDeviceDetected;
        }

        /// <summary>
        /// Rounds halves away from zero through decimal, so 12.5 gives 13 where Math.Round's
        /// default would give 12. AnalyseData passes 0 digits.
        /// </summary>
        private static double Round(double value, int digits)
        {
            decimal d = Convert.ToDecimal(value);
            d = decimal.Round(d, digits, MidpointRounding.AwayFromZero);
            return Convert.ToDouble(d);
        }

        /// <summary>
        /// Splits the read buffer into NumberOfInputReports slices of 65 bytes, byte 0 being the
        /// report ID, logs a hex dump and decodes by command name. Most cases use the first slice
        /// whose bytes 1 and 2 equal the request's first two bytes. When no slice matches, the
        /// previous values stay unchanged.
        /// </summary>
        private void AnalyseData(Byte[] InBuffer, string command)
        {
            string dataString = string.Empty;
            Int32ToByte byteVal;
            byteVal.Value = 0;
            int pos;

            //In case there are more than 1 report, we have to extract them.
            List<byte[]> DataReports = new List<byte[]>();

            //Add all inputreports to a list.
            for (int rept = 0; rept < NumberOfInputReports; rept++)
            {
                DataReports.Add(new byte[65]);
                for (int pos2 = 0; pos2 < 65; pos2++)
                {
                    DataReports[rept][pos2] = InBuffer[(rept * 65) + pos2];
                }
            }

            List<int> Table1Data = new List<int>();
            List<int> Table2Data = new List<int>();
            List<int> Table3Data = new List<int>();
            List<int> Table4Data = new List<int>();

            // All four counts are reset on every answer, including poll answers. Only the case for
            // the table being read sets its own count again.
            PCV_Values.Table1Count = 0;
            PCV_Values.Table2Count = 0;
            PCV_Values.Table3Count = 0;
            PCV_Values.Table4Count = 0;

            for (int i = 0; i < NumberOfInputReports; i++)
            {
                for (int j = 0; j < 65; j++)
                {
                    dataString = dataString + InBuffer[(i * 65) + j].ToString("X2") + " ";
                }
                dataString += "\r\n";
            }

            PCVvalues.Diagnostics += "Input report: \r\n" + dataString + "\r\n";
            
            switch (command)
            {
                case "05 00":
                    { 
                        //First check if input report is valid.
                        pos = SearchForValidReport(DataReports, "B01A");
                        if (pos<0) break;

                        // Multi-byte values are little-endian, with the higher index as the high
                        // byte: 0x0F at 11 and 0xA0 at 10 give 4000.
                        PCV_Values.RPM=DataReports[pos][11]*256+DataReports[pos][10];
                        // Integer division truncates, so a raw value of 999 gives 99.
                        PCV_Values.TpsValuePercent = (DataReports[pos][13] * 256 + DataReports[pos][12]) / 10;
                        
                        // The raw 16-bit value is divided by 100 and rounded: raw 5000 gives 50,
                        // and raw 4950 gives 49.5, which rounds away from zero to 50.
                        PCV_Values.Chan0_OUTDutyCycle = Round(((DataReports[pos][18] * 256 + DataReports[pos][17]) / 100.0), 0);
                        PCV_Values.Chan1_OUTDutyCycle = Round(((DataReports[pos][20] * 256 + DataReports[pos][19]) / 100.0), 0);
                        PCV_Values.Chan2_OUTDutyCycle = Round(((DataReports[pos][22] * 256 + DataReports[pos][21]) / 100.0), 0);
                        PCV_Values.Chan3_OUTDutyCycle = Round(((DataReports[pos][24] * 256 + DataReports[pos][23]) / 100.0), 0);

                        // The four bytes of each channel are stored as b0 to b3 of byteVal, and
                        // its Value is read. That value is then divided by 100 and rounded like
                        // the duty cycles.
                        byteVal.b0 = DataReports[pos][25];
                        byteVal.b1 = DataReports[pos][26];
                        byteVal.b2 = DataReports[pos][27];
                        byteVal.b3 = DataReports[pos][28];
                        PCV_Values.Chan0_FuelChange = Round((byteVal.Value / 100.0),0);

                        byteVal.b0 = DataReports[pos][29];
                        byteVal.b1 = DataReports[pos][30];
                        byteVal.b2 = DataReports[pos][31];
                        byteVal.b3 = DataReports[pos][32];
                        PCV_Values.Chan1_FuelChange = Round((byteVal.Value / 100.0), 0);

                        byteVal.b0 = DataReports[pos][33];
                        byteVal.b1 = DataReports[pos][34];
                        byteVal.b2 = DataReports[pos][35];
                        byteVal.b3 = DataReports[pos][36];
                        PCV_Values.Chan2_FuelChange = Round((byteVal.Value / 100.0), 0);

                        byteVal.b0 = DataReports[pos][37];
                        byteVal.b1 = DataReports[pos][38];
                        byteVal.b2 = DataReports[pos][39];
                        byteVal.b3 = DataReports[pos][40];
                        PCV_Values.Chan3_FuelChange = Round((byteVal.Value / 100.0), 0);
                    }
                break;

                case "Get Serial":
                    pos=SearchForValidReport(DataReports,"3C48");
                    if (pos <0) break;
	
		            // Twelve bytes from byte 10, each turned into one character by its code point.
		            string serial="";
		            for (int pos2=0;pos2<12;pos2++)
		            {
			            serial=serial+char.ConvertFromUtf32(DataReports[pos][pos2+10]);
		            }
		            PCV_Values.serialNumber=serial;
                    break;
        		
                case "Get Map Type":
                    pos=SearchForValidReport(DataReports,"5005");
                    if (pos < 0) break;
                    // Bytes 30 and 31 read as one little-endian 16-bit number.
                    PCV_Values.MapVersion = DataReports[pos][31] * 256 + DataReports[pos][30];
                    break;

                 case "Get Map Info Commande Code":
                    pos = SearchForValidReport(DataReports, "D761");
                    if (pos < 0) break;
                    // Kept as "XX YY", exactly five characters, which the "Get Map Info" request
                    // splices in with Remove(24, 5).
                    CommandCode = DataReports[pos][34].ToString("X2") + " " + DataReports[pos][35].ToString("X2");
                    break;

                case "Get Map Info":
                    pos = SearchForValidReport(DataReports, "D17A");
                    if (pos < 0) break;
                    // MapRows sets the size of every table (MapRows * 10 values) for ReadTable and
                    // SendTable. MAPRPMResolution is the second 16-bit value minus the first, for
                    // example 1000 - 500 = 500.
                    PCV_Values.MapRows = DataReports[pos][10];
                    PCV_Values.MAPRPMResolution = (DataReports[pos][17] * 256 + DataReports[pos][16]) - (DataReports[pos][15] * 256 + DataReports[pos][14]);
                    break;

                case "Get Table 1":
		            // Collects up to 55 values from byte 10 of the first report marked 16 1C. It
		            // then takes up to four further reports, also marked 16 1C, with 60 values
		            // each from byte 5, stopping once TableExpectedLenth values are in. Each byte
		            // goes through CalcTableValue. A 256-value part uses 55 + 60 + 60 + 60 + 21
		            // values.
		            Table1Data.Clear();
                    for (int repnum = 0; repnum < DataReports.Count; repnum++)
                    {
                        if (DataReports[repnum][1].ToString("X2") + DataReports[repnum][2].ToString("X2") == "161C")
                        {
                            for (int i = 0; i < 55; i++)
                            {
                                Table1Data.Add(CalcTableValue(DataReports[repnum][i + 10]));
                                if (Table1Data.Count == TableExpectedLenth) { i = 55; }
                            }
                            DataReports.RemoveAt(repnum);
                            repnum = DataReports.Count;
                        }
                    }

                    if (Table1Data.Count < TableExpectedLenth)
                    {
                        for (int j=1;j<=4;j++)
                        {
                            for (int repnum = 0; repnum < DataReports.Count; repnum++)
                            {
                                if (DataReports[repnum][1].ToString("X2") + DataReports[repnum][2].ToString("X2") == "161C")
                                {
                                    for (int i = 0; i < 60; i++)
                                    {
                                        Table1Data.Add(CalcTableValue(DataReports[repnum][i + 5]));
                                        if (Table1Data.Count == TableExpectedLenth) { i = 60; j = 4; repnum = 10; }
                                    }
                                    DataReports.RemoveAt(repnum);
                                    repnum = DataReports.Count;
                                }
                            }
                        }

                    }

                    // Only the part at device address 0 clears Table1, and later parts append. A
                    // two-part read of 300 values therefore gives 256 + 44 entries.
                    if (TablePosition==0) PCV_Values.Table1.Clear();
                    PCV_Values.Table1.AddRange(Table1Data);
                    PCV_Values.Table1Count = PCV_Values.Table1.Count;

                    for (int i = 0; i < PCV_Values.Table1.Count; i++)
                    {
                        // IntTable1 mirrors Table1 as shorts, so it needs room for every entry,
                        // with indexes up to Table1.Count - 1.
                        PCV_Values.IntTable1[i] = (short)PCV_Values.Table1[i];
                    }

                    // Cleared whether or not data was found, so ReadTable moves on to the next
                    // part even when the answer held no table data.
                    TransferBussy = false;
                    break;

                 // Same extraction as table 1. The list is cleared only for the part starting at
                 // device address MapRows * 10, the start of table 2.
                 case "Get Table 2":
		            Table2Data.Clear();
                    for (int repnum = 0; repnum < DataReports.Count; repnum++)
                    {
                        if (DataReports[repnum][1].ToString("X2") + DataReports[repnum][2].ToString("X2") == "161C")
                        {
                            for (int i = 0; i < 55; i++)
                            {
                                Table2Data.Add(CalcTableValue(DataReports[repnum][i + 10]));
                                if (Table2Data.Count == TableExpectedLenth) { i = 55; }
                            }
                            DataReports.RemoveAt(repnum);
                            repnum = DataReports.Count;
                        }
                    }

                    if (Table2Data.Count < TableExpectedLenth)
                    {
                        for (int j = 1; j <= 4; j++)
                        {
                            for (int repnum = 0; repnum < DataReports.Count; repnum++)
                            {
                                if (DataReports[repnum][1].ToString("X2") + DataReports[repnum][2].ToString("X2") == "161C")
                                {
                                    for (int i = 0; i < 60; i++)
                                    {
                                        Table2Data.Add(CalcTableValue(DataReports[repnum][i + 5]));
                                        if (Table2Data.Count == TableExpectedLenth) { i = 60; j = 4; repnum = 10; }
                                    }
                                    DataReports.RemoveAt(repnum);
                                    repnum = DataReports.Count;
                                }
                            }
                        }

                    }

                    if (TablePosition == PCV_Values.MapRows * 10) PCV_Values.Table2.Clear();
                    PCV_Values.Table2.AddRange(Table2Data);
                    PCV_Values.Table2Count = PCV_Values.Table2.Count;

                    for (int i = 0; i < PCV_Values.Table2.Count; i++)
                    {
                        PCV_Values.IntTable2[i] = (short)PCV_Values.Table2[i];
                    }

                    TransferBussy = false;
                    break;

                  // Same extraction as table 1, with the list cleared for the part at 2 * MapRows
                  // * 10.
                  case "Get Table 3":
		            Table3Data.Clear();
                    for (int repnum = 0; repnum < DataReports.Count; repnum++)
                    {
                        if (DataReports[repnum][1].ToString("X2") + DataReports[repnum][2].ToString("X2") == "161C")
                        {
                            for (int i = 0; i < 55; i++)
                            {
                                Table3Data.Add(CalcTableValue(DataReports[repnum][i + 10]));
                                if (Table3Data.Count == TableExpectedLenth) { i = 55; }
                            }
                            DataReports.RemoveAt(repnum);
                            repnum = DataReports.Count;
                        }
                    }

                    if (Table3Data.Count < TableExpectedLenth)
                    {
                        for (int j = 1; j <= 4; j++)
                        {
                            for (int repnum = 0; repnum < DataReports.Count; repnum++)
                            {
                                if (DataReports[repnum][1].ToString("X2") + DataReports[repnum][2].ToString("X2") == "161C")
                                {
                                    for (int i = 0; i < 60; i++)
                                    {
                                        Table3Data.Add(CalcTableValue(DataReports[repnum][i + 5]));
                                        if (Table3Data.Count == TableExpectedLenth) { i = 60; j = 4; repnum = 10; }
                                    }
                                    DataReports.RemoveAt(repnum);
                                    repnum = DataReports.Count;
                                }
                            }
                        }

                    }

                    if (TablePosition == 2 * PCV_Values.MapRows * 10) PCV_Values.Table3.Clear();
                    PCV_Values.Table3.AddRange(Table3Data);
                    PCV_Values.Table3Count = PCV_Values.Table3.Count;

                    for (int i = 0; i < PCV_Values.Table3.Count; i++)
                    {
                        PCV_Values.IntTable3[i] = (short)PCV_Values.Table3[i];
                    }

                    TransferBussy = false;
                    break;

                 // Same extraction as table 1, with the list cleared for the part at 3 * MapRows *
                 // 10.
                 case "Get Table 4":
		            Table4Data.Clear();
                    for (int repnum = 0; repnum < DataReports.Count; repnum++)
                    {
                        if (DataReports[repnum][1].ToString("X2") + DataReports[repnum][2].ToString("X2") == "161C")
                        {
                            for (int i = 0; i < 55; i++)
                            {
                                Table4Data.Add(CalcTableValue(DataReports[repnum][i + 10]));
                                if (Table4Data.Count == TableExpectedLenth) { i = 55; }
                            }
                            DataReports.RemoveAt(repnum);
                            repnum = DataReports.Count;
                        }
                    }

                    if (Table4Data.Count < TableExpectedLenth)
                    {
                        for (int j = 1; j <= 4; j++)
                        {
                            for (int repnum = 0; repnum < DataReports.Count; repnum++)
                            {
                                if (DataReports[repnum][1].ToString("X2") + DataReports[repnum][2].ToString("X2") == "161C")
                                {
                                    for (int i = 0; i < 60; i++)
                                    {
                                        Table4Data.Add(CalcTableValue(DataReports[repnum][i + 5]));
                                        if (Table4Data.Count == TableExpectedLenth) { i = 60; j = 4; repnum = 10; }
                                    }
                                    DataReports.RemoveAt(repnum);
                                    repnum = DataReports.Count;
                                }
                            }
                        }

                    }

                    if (TablePosition == 3 * PCV_Values.MapRows * 10) PCV_Values.Table4.Clear();
                    PCV_Values.Table4.AddRange(Table4Data);
                    PCV_Values.Table4Count = PCV_Values.Table4.Count;

                    for (int i = 0; i < PCV_Values.Table4.Count; i++)
                    {
                        PCV_Values.IntTable4[i] = (short)PCV_Values.Table4[i];
                    }

                    TransferBussy = false;
                    break;

                case "Get Notes":
                    // Takes 55 bytes from byte 10 of the matched report and 60 bytes from byte 5
                    // of each of the next four slices, 295 characters in all. It indexes InBuffer
                    // directly in 65-byte steps. The match must be at slice 10 or earlier so that
                    // all four following slices lie inside the fifteen. Zero bytes become NUL
                    // characters and stay in the string.
                    pos = SearchForValidReport(DataReports, "9D37");
                    if (pos < 0) break;
                    List<byte> notes = new List<byte>();
                    for (int i = 0; i < 55; i++)
                    {
                        notes.Add(InBuffer[(pos * 65) + i + 10]);
                    }
                    for (int j = 1; j <= 4; j++)
                    {
                        for (int i = 0; i < 60; i++)
                        {
                            notes.Add(InBuffer[((pos + j) * 65) + 5 + i]);
                        }
                    }
                    string notestring = string.Empty;
                    for (int k = 0; k < notes.Count; k++)
                    {
                        notestring = notestring + char.ConvertFromUtf32(notes[k]);
                    }
                    PCVvalues.Notes = notestring;
                    // Cleared only on a match; with no match, ReadNotes waits out its full second.
                    TransferBussy = false;
                    break;
                default:
                    // Any other name, including the poll command "05 00", decodes nothing here and
                    // only releases a waiting caller.
                    TransferBussy = false;
                    break;
            }
        }

        /// <summary>
        /// Compares bytes 1 and 2 of each slice, written as two uppercase hex digits each, with
        /// ReportID; bytes 0xB0 and 0x1A give "B01A". Returns the first matching index, or -1.
        /// Reports must hold at least NumberOfInputReports entries.
        /// </summary>
        private int SearchForValidReport(List<byte[]> Reports, string ReportID)
        {
            int foundpos = -1;
            string strb;
            for (int pos = 0; pos < NumberOfInputReports; pos++)
            {
                strb=Reports[pos][1].ToString("X2") + Reports[pos][2].ToString("X2");
                if (ReportID == strb)
                {
                    foundpos = pos;
                    break;
                }
            }
            return (foundpos);
        }

        /// <summary>
        /// Asks the driver for NumberOfInputReports buffers unless ReceiveOnly is set, then queries
        /// the count; failures are ignored.
        /// </summary>
        private void SetInputReportBufferSize(bool ReceiveOnly)
        {
            try
            {

                if (!ReceiveOnly)
                {
                    // Set the size of the Input report buffer.
                    _MyHID.SetNumberOfInputBuffers(_ReadHandle, NumberOfInputReports);
                }
                GetInputReportBufferSize();
            }
            catch (Exception)
            {
            }

        }

        private void GetInputReportBufferSize()
        {
            // Get the number of Input report buffers reserved by the host controller.

            int numberOfInputBuffers = 0;

            try
            {
                _MyHID.GetNumberOfInputBuffers(_ReadHandle, ref numberOfInputBuffers);
            }
            catch (Exception)
            {
            }
        }                 
        
        // Sends an Output report to the device and, unless writeOnly is set,
        // reads the answer.

        private void ReadAndWriteToDevice(bool writeOnly, string commandString)
        {
            // A device that was not found is searched for again before every exchange, so a device
            // that appears later is picked up by the next poll. Exceptions end the call silently.
            try
            {
                // Don't read or write unless the device has been detected.
                if (!(_MyDeviceDetected))
                {
                    // Find the device and learn about its capabilities.
                    _MyDeviceDetected = FindTheHid();
                }

                if (_MyDeviceDetected)
                {
                    // Use ReadFile and WriteFile to exchange reports with the device.
                    ExchangeInputAndOutputReports(writeOnly, commandString, false);
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Starts one asynchronous read, decoded under the current LastCommand, with no write
        /// before it.
        /// </summary>
        private void ServiceReadTimer(object ar)
        {
            //Use this function to read Input Reports.
            bool success = true;
            ReadInputReport(ref success, LastCommand);
        }

        /// <summary>
        /// Runs on a thread-pool thread at each tick. Ticks can overlap, and DeviceFree keeps their
        /// exchanges one at a time.
        /// </summary>
        private void ServiceWriteTimer(object ar)
        {
            //Use this function to slowly send read commands to the device.
            LastCommand = Commands[CommandPointer];
            // Pre-increment, then wrap: with one entry in Commands the pointer goes 0, 1, back to
            // 0.
            if (++CommandPointer == Commands.Length) CommandPointer = 0;

            ReadAndWriteToDevice(false, LastCommand);       
        }        
        //------------------------------------------------------------
        
        public void SendNotes()
        {
            // Pauses polling and writes the notes as five output reports without reading any
            // answer. The first report carries 50 characters and the others 60, 60, 60 and 26, for
            // 256 in all. Shorter notes are padded with 00, and longer ones are cut.
            if (WriteTimer != null) WriteTimer.Dispose();
            System.Threading.Thread.Sleep(15);
            string commandString;

            // Each character must fit in a byte. Convert.ToByte throws for codes above 255, and
            // the exception leaves SendNotes before polling is restarted.
            char[] notes = PCV_Values.Notes.ToCharArray();

            //initial string for first 50 notes
            commandString = "E1 36 00 00 04 00 0A 01 00 78 00 00 00 01";

            // Fourteen header bytes plus 50 characters make 64 command bytes.
            for (int i = 0; i < 50; i++)
            {
                if (i < notes.Length)
                {
                    // ToString("X") gives no leading zero: 'A' (65) becomes "41" and a tab (9)
                    // becomes "9". The base-16 parse in ExchangeInputAndOutputReports accepts
                    // both.
                    commandString = commandString + " " + Convert.ToByte(notes[i]).ToString("X");
                }
            else
            {
                commandString += " 00";
            }
            }
            ReadAndWriteToDevice(true, commandString);
            System.Threading.Thread.Sleep(2);

            for (int j = 1; j <= 4; j++)
            {
                commandString = "E1 36 00 00";

                for (int i = 0; i < 60; i++)
                {
                    // The character index for report j is 50 + (j - 1) * 60 + i, so report 2 at i
                    // 0 picks character 110.
                    if (50 + (j - 1) * 60 + i < notes.Length)
                    {
                        commandString = commandString + " " + Convert.ToByte(notes[50 + (j - 1) * 60 + i]).ToString("X");
                    }
                    else
                    {
                        commandString += " 00";
                    }

                    // In the fourth report, after the 26th character (index 50 + 180 + 25 = 255),
                    // a fixed tail is appended and the loop ends.
                    if ((j == 4) && (i == 25))
                    {
                        commandString += " 35 01 94 15 64 64 64 64 64 64 64 64 64 64 64 64 64 64 64 64 64 64 64 64 64 64 64 64 64 64 64 64 64 64";
                        i = 60;
                    }
                }

                ReadAndWriteToDevice(true, commandString);
                // Short pauses between writes. Nothing is read back, so DeviceFree is released
                // right after each write.
                System.Threading.Thread.Sleep(2);
            }

            // Polling resumes 350 ms later, but only if it was running before.
            if (WriteTimer != null) WriteTimer = new System.Threading.Timer(ServiceWriteTimer, null, 350, WriteTimerInterval);
        }

        

        /// <summary>
        /// Writes one table back to the device in parts of at most 256 values, at the same
        /// addresses that ReadTable reads, converting each value with CalcRealPCVvalue. No answers
        /// are read.
        /// </summary>
        public void SendTable(int TableNumber)
        {
            string commandString = string.Empty;
            if (WriteTimer != null) WriteTimer.Dispose();
            System.Threading.Thread.Sleep(15);

            int TableLength = PCV_Values.MapRows * 10;
            // Same part count as ReadTable, so 300 values give 2 parts.
            int NumberOfWriteOperation = (TableLength / 256) + 1;
            int tableposition = 0;
            int WriteLength = 256;
            int tableitem = 0;
            // Continuation reports after the first report of a part: 4 for a full 256-value part
            // (50 + 60 + 60 + 60 + 26).
            int NumberOfFiles = 4;
            // HighResolutionIsUsed is false, so in each case only the second loop runs. Values in
            // IntTableN are copied into TableN, and TableN is then sent.
            bool HighResolutionIsUsed = false;
            // Table refers to the chosen list itself, not a copy, so the copy from IntTableN stays
            // in PCV_Values.
            List<int> Table;
            
            //Calc start adress in PC Table and set table ponter
            switch (TableNumber)
            {
                case 1:
                    tableposition = 0;

                    if (HighResolutionIsUsed )
		            {
			            for (int pos=0;pos<PCV_Values.Table1.Count;pos++)
			            {
				            PCV_Values.IntTable1[pos]=(short)PCV_Values.Table1[pos];
			            }
		            }

		            //Set the actual PC table value in curve.
		            for (int pos=0;pos<PCVvalues.Table1.Count;pos++) 
		            {
			            PCVvalues.Table1[pos]=PCVvalues.IntTable1[pos];
		            }
		            Table=PCVvalues.Table1;
                    break;

                 case 2:
                    tableposition = TableLength;

                    if (HighResolutionIsUsed)
		            {
			            for (int pos=0;pos<PCV_Values.Table2.Count;pos++)		
			            {
				            PCV_Values.IntTable2[pos]=(short)PCV_Values.Table2[pos];
			            }
		            }
		            //Set the actual PC table value in curve.
		            for (int pos=0;pos<PCVvalues.Table2.Count;pos++)		
		            {
			            PCVvalues.Table2[pos]=PCVvalues.IntTable2[pos];	
		            }
		            Table=PCVvalues.Table2;

                    break;

                  case 3:

                    tableposition = 2 * TableLength;
                    if (HighResolutionIsUsed)
		            {
			            for (int pos=0;pos<PCV_Values.Table3.Count;pos++)		
			            {
				            PCV_Values.IntTable3[pos]=(short)PCV_Values.Table3[pos];
			            }
		            }

		            //Set the actual PC table value in curve.
		            for (int pos=0;pos<PCVvalues.Table3.Count;pos++)		
		            {
			            PCVvalues.Table3[pos]=PCVvalues.IntTable3[pos];	
		            }
		            Table=PCVvalues.Table3;
                    break;

                 case 4:
                    tableposition = 3 * TableLength;
                    if (HighResolutionIsUsed)
		            {
			            for (int pos=0;pos<PCV_Values.Table4.Count;pos++)		
			            {
				            PCV_Values.IntTable4[pos]=(short)PCV_Values.Table4[pos];
			            }
		            }

		            //Set the actual PC table value in curve.
		            for (int pos=0;pos<PCVvalues.Table4.Count;pos++)		
		            {
			            PCVvalues.Table4[pos]=PCVvalues.IntTable4[pos];	
		            }
		            Table=PCVvalues.Table4;
                    break;

                // Any table number other than 1 to 4 writes table 1 at address 0.
                default:
		            tableposition=0;

		            if (HighResolutionIsUsed)
		            {
			            for (int pos=0;pos<PCV_Values.Table1.Count;pos++)		
			            {
				            PCV_Values.IntTable1[pos]=(short)PCV_Values.Table1[pos];
			            }
		            }

		            //Set the actual PC table value in curve.
		            for (int pos=0;pos<PCVvalues.Table1.Count;pos++)		
		            {
			            PCVvalues.Table1[pos]=PCVvalues.IntTable1[pos];	
		            }
		            Table=PCVvalues.Table1;
                    break;
            }

            for (int j = 0; j < NumberOfWriteOperation; j++)
            {
                if (j == NumberOfWriteOperation - 1)
                {
                    WriteLength = TableLength - (j * 256);
                    // For the last part, the values left after the first report's 50 are rounded
                    // up to whole 60-value reports. 44 gives (44 - 50 + 59) / 60 = 0, and 120
                    // gives 129 / 60 = 2 (50 + 60 + 10).
                    NumberOfFiles = (WriteLength - 50 + 59) / 60;
                }
                // Header: fixed bytes, then the length plus 10, the device address and the length,
                // each as a little-endian pair. For the second part of a 300-value table 1 this
                // gives "36 00", "00 01" and "2C 00".
                commandString = "1C 46 00 00 04 00 " + IntToHexString(WriteLength + 10) + " " + IntToHexString(tableposition) + " 00 00 " + IntToHexString(WriteLength);

                for (int i = 0; i < 50; i++)
                {
                    if (tableitem < WriteLength)
                    {
                        // Index j * 256 + i picks the value within the whole table. After
                        // tableitem reaches WriteLength, the remaining slots are 00.
                        commandString = commandString + " " + CalcRealPCVvalue(Table[(j * 256) + i]).ToString("X");
                        tableitem++;
                    }
                    else
                    {
                        commandString += " 00";
                    }
                }
                ReadAndWriteToDevice(true, commandString);
                System.Threading.Thread.Sleep(2);

                // Continuation reports are needed only when the part has more than 50 values.
                if (tableitem < WriteLength)
                {

                    for (int k = 1; k <= NumberOfFiles; k++)
                    {
                        commandString = "1C 46 00 00";

                        for (int i = 0; i < 60; i++)
                        {
                            commandString = commandString + " " + CalcRealPCVvalue(Table[(j * 256) + tableitem]).ToString("X");
                            tableitem++;

                            // After the part's last value in its last continuation report, the
                            // rest of the 60 slots is filled with 35 and the loop ends. A last
                            // value at i = 25 is followed by 34 fill bytes.
                            if ((k == NumberOfFiles) && (tableitem == WriteLength))
                            {
                                for (int l = 0; l < ((60 - i - 1)); l++)
                                {
                                    commandString += " 35";
                                }
                                i = 60;
                            }
                        }

                        ReadAndWriteToDevice(true, commandString);
                        System.Threading.Thread.Sleep(2);
                    }
                }

                // Moves the device address on by the length just written and restarts the per-part
                // count; the Table index still offsets by j * 256.
                System.Threading.Thread.Sleep(30);
                tableposition = tableposition + WriteLength;
                tableitem = 0;
            }

            // The last report built is sent once more before polling resumes.
            ReadAndWriteToDevice(true, commandString);
            if (WriteTimer != null) WriteTimer = new System.Threading.Timer(ServiceWriteTimer, null, 350, WriteTimerInterval);

        }                
            
        /// <summary>
        /// Maps a device byte to a table value in two linear pieces. Up to 160 it subtracts 100
        /// (150 gives 50, 0 gives -100). Above 160 each step counts 2 from 60 (161 gives 62, 200
        /// gives 140, 255 gives 250).
        /// </summary>
        private int CalcTableValue(byte input)
        {
            int result = 0;
            if (input <= 160)
            {
                result = (input - 100);
            }
            else
            {
                result = ((input - 160) * 2) + 60;
            }
            return result;
        }

        /// <summary>
        /// Inverse of CalcTableValue. Up to 60 it adds 100 (50 gives 150). Above 60 it halves the
        /// excess with integer division (80 and 81 both give 170, 250 gives 255). Values below -100
        /// or above 251 do not fit a byte, and the cast keeps the low 8 bits, so 252 gives 256 and
        /// then 0.
        /// </summary>
        private Byte CalcRealPCVvalue(int input)
        {
            byte bwt = 0;
            if (input <= 60)
            {
                input += 100;
            }
            else
            {
                input = ((input - 60) / 2) + 160;
            }
            bwt = (byte)input;
            return bwt;

        }

        /// <summary>
        /// Formats the low 16 bits of a non-negative value as two uppercase hex bytes, low byte
        /// first: 300 gives "2C 01" and 44 gives "2C 00".
        /// </summary>
        private string IntToHexString(int i)
        {
            string retur;
            byte[] num = new byte[2];
            num[0] = (byte)(i / 256);
            num[1] = (byte)(i - (num[0] * 256));
            retur = num[1].ToString("X2") + " " + num[0].ToString("X2");
            return retur;
        }               
    }
}
