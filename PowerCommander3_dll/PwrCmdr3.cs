/*
 * Drives one USB HID device with vendor 0x10B6 and product 0x0001. It finds and opens the device,
 * sends space-separated hex command strings as output reports, and decodes the input reports that
 * answer them into the shared PwrCmdr3values object. StartCommunication sends a wake-up write and
 * a series of one-off reads, then starts a thread-pool timer that cycles through the Commands
 * array. Every exchange goes through ExchangeInputAndOutputReports, which holds DeviceFree from
 * its write until the asynchronous read's callback has run AnalyseData, so timer polls and caller
 * requests take turns on the device. The public read and send methods pause that timer while they
 * work and start it again only if polling was running.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;//needed for [DllImport...]
using System.Windows.Forms;
using System.Reflection;      //Needed For  System.Reflection.Assembly
using System.Threading;


namespace PowerCommander3_dll
    {

    /// <summary>
    /// Main Class - Operates a PowerCommander 3
    /// </summary>
    public class PwrCmdr3
        {

        #region "Variables"
        private const int ReadTimerInterval = 30;   			//      DLL Version 2.01
        /// <summary>
        /// Period in milliseconds of the polling timer. GetChannelSetup also uses it as the pause
        /// after each of its four requests.
        /// </summary>
        private const int WriteTimerInterval = 50;              //                2.01

        /// <summary>
        /// Index of the next Commands entry that ServiceWriteTimer sends. It runs from 0 to 5 and
        /// wraps back to 0 after the sixth entry.
        /// </summary>
        int CommandPointer = 0;
        /// <summary>
        /// Each ValidCmd flag is set only when AnalyseData has filled the matching result buffer
        /// exactly from one answer. AnalyseData clears all flags at the start of every analysis
        /// except the four channel-setup flags. Those four stay set across later answers, and
        /// SendChannelSetup reads them to decide which channels it may write back.
        /// </summary>
        bool ValidCmd20Result = false;
        bool ValidCmd22Result = false;
        bool ValidCmd3600Result = false;
        bool ValidCmd3601Result = false;
        bool ValidCmd3602Result = false;
        bool ValidCmd3603Result = false;
        bool ValidCmd3AResult = false;
        bool ValidCmd30Result = false;
        bool ValidCmd32Result = false;
        bool ValidCmd38Result = false;
        bool ValidCmd3CResult = false;
        bool ValidCmd34Result = false;
        bool ValidCmd10Result = false;
        bool ValidCmd14Result = false;
        bool ValidCmd04Result = false;        
        /// <summary>
        /// Set to true when FindTheHid cannot open the overlapped read handle. In that case the
        /// write handle is never opened and stays at -1.
        /// </summary>
        bool _ExclusiveAccess;
        /// <summary>
        /// _HIDHandle is the query-only handle FindTheHid keeps open on the matched device, and
        /// _ReadHandle and _WriteHandle carry the reports. FindTheHid sets all three to -1 before
        /// each search. ExchangeInputAndOutputReports sends nothing while either report handle is
        /// -1.
        /// </summary>
        int _HIDHandle;
        /// <summary>
        /// Holds the device attributes and capabilities that FindTheHid fills in.
        /// Capabilities.OutputReportByteLength and InputReportByteLength size every buffer the
        /// exchanges build, so they are only meaningful after a successful search.
        /// </summary>
        private HID_Test_Application.Hid _MyHID = new HID_Test_Application.Hid();
        string HIDUsage;
        bool _MyDeviceDetected = false;
        string _MyDevicePathName;
        /// <summary>
        /// The single values object that AnalyseData writes on read-callback threads and that
        /// callers reach through PC3Values and edit before calling the send methods. It is assigned
        /// only here, so a reference a caller keeps stays current.
        /// </summary>
        PwrCmdr3values PC3values = new PwrCmdr3values();
        int _ReadHandle;
        int _WriteHandle;
        private TimerCallback ReadTimerCallBack;        //                                        2.01
        private System.Threading.Timer ReadTimer;       //      Replaces Forms.Timer for more      2.01
        private TimerCallback WriteTimerCallBack;       //      consistent timing behaviour in     2.01
        private System.Threading.Timer WriteTimer;      //      embedded applications.		2.01
        /// <summary>
        /// The command most recently handed to ReadAndWriteToDevice by the public methods and the
        /// timer; ServiceReadTimer analyses against it. Answers from ExchangeInputAndOutputReports
        /// are instead matched to the command captured when their read began.
        /// </summary>
        string LastCommand = "";

        /// <summary>
        /// Result buffers sized to the exact byte count AnalyseData waits for: 15 for the 20 and 24
        /// answers, 13 for each 22 channel, 19 for each 36 channel, 714 for a table and 771 for the
        /// notes. A buffer is shared by every command that reuses it; for example, all four 22
        /// channels use cmd22Result and every table uses cmd10Result. A buffer keeps the stale
        /// bytes left by an earlier answer when a new one is cut short.
        /// </summary>
        byte[] cmd20Result = new byte[15];
        byte[] cmd22Result = new byte[13];
        byte[] cmd3600Result = new byte[19];
        byte[] cmd3601Result = new byte[19];
        byte[] cmd3602Result = new byte[19];
        byte[] cmd3603Result = new byte[19];
        byte[] cmd3AResult = new byte[131];
        byte[] cmd30Result = new byte[43];
        byte[] cmd32Result = new byte[31];
        byte[] cmd38Result = new byte[21];
        byte[] cmd3CResult = new byte[131];
        byte[] cmd34Result = new byte[41];
        /// <summary>
        /// Stored as sbyte because each table byte is shifted down by 100 as it arrives. Raw bytes
        /// 0 to 227 fit the sbyte range of -100 to 127.
        /// </summary>
        sbyte[] cmd10Result = new sbyte[714];
        byte[] cmd14Result = new byte[771];
        byte[] cmd04Result = new byte[27];
        /// <summary>
        /// Used both as the driver's input-buffer count set by SetInputReportBufferSize and as the
        /// number of reports one read buffer holds. With the 33-byte reports AnalyseData expects, a
        /// report carries at most 30 payload bytes. The 771-byte notes answer therefore needs at
        /// least 26 reports, and a 714-byte table needs at least 24.
        /// </summary>
        int NumberOfInputBuffers = 70;
        /// <summary>
        /// Hex log of the decoded answers. It also serves as the lock object that keeps two
        /// AnalyseData calls from writing the shared result buffers and PC3values at the same time.
        /// </summary>
        StringBuilder DataSeriesString = new StringBuilder();
        ManualResetEvent NotesRead = new ManualResetEvent(false);   //Set once the notes asked for have been analysed
        AutoResetEvent DeviceFree = new AutoResetEvent(true);       //Taken by one exchange from its write to the end of its read
        /// <summary>
        /// The six requests the polling timer sends, in this order. In each four-byte command
        /// string of this class, the last byte equals the XOR of the first three; for example, 22 ^
        /// 01 ^ 00 = 23 and 37 ^ 00 ^ C8 = FF.
        /// </summary>
        string[] Commands = {"20 00 00 20", "24 00 00 24", "22 00 00 22", "22 01 00 23", "22 02 00 20", "22 03 00 21"};
        /// <summary>
        /// Lists the device paths for a device-interface GUID; FindTheHid passes it the HID class
        /// GUID.
        /// </summary>
        HID_Test_Application.DeviceManagement _MyDeviceManagement = new HID_Test_Application.DeviceManagement();
        #endregion


        /// <summary>
        /// Constructor
        /// </summary>
        public PwrCmdr3()
            {
            // Opens the device at construction, so a new object already has handles and
            // capabilities if the device is plugged in. Nothing is sent until StartCommunication.
            FindTheHid();
            ReadTimerCallBack = new TimerCallback(ServiceReadTimer);    //  Callback handler for new Read Timer
            WriteTimerCallBack = new TimerCallback(ServiceWriteTimer);  //  Callback handler for new Write Timer
            }


        /// <summary>
        /// Delegate for Asynchronous Function 'ReadInputReport
        /// </summary>
        /// <param name="readHandle"></param>
        /// <param name="hidHandle"></param>
        /// <param name="writeHandle"></param>
        /// <param name="myDeviceDetected"></param>
        /// <param name="readBuffer"></param>
        /// <param name="success"></param>
        private delegate void ReadInputReportDelegate(int readHandle, int hidHandle, int writeHandle, ref bool myDeviceDetected, ref byte[] readBuffer, ref bool success);

        

            /// <summary>
            /// Returns whether the USB/HID device is detected
            /// </summary>
            /// <returns></returns>
        public bool DevicePresent
            {
            get
                {
                // Runs a full search on every read, so each read closes the current handles and
                // opens new ones, even while the polling timer is running.
                FindTheHid();
                return (_MyDeviceDetected);
                }
            }



        /// <summary>
        /// Provides access to the PowerCommander 3 values as a structure
        /// </summary>
        /// <returns></returns>
        public PwrCmdr3values PC3Values
            {
            get
                {
                // Returns the live object, not a snapshot. Its fields change whenever an answer is
                // analysed on a read-callback thread.
                return this.PC3values;
                }
            }

        

        /// <summary>
        /// Sets up the PowerCommander 3 for communiction
        /// </summary>
        /// <returns></returns>
        public bool StartCommunication()
            {
            bool success;
            // Pause in milliseconds between the startup requests. Table requests are followed by
            // twice this, 300 ms, and the channel setup by the same 300 ms.
            int commandDelay=150; //mS

            if (this.DevicePresent)
                {
                this.StopCommunication();           //A second start leaves no earlier polling behind
                // Sets the driver's input-buffer count on the read handle to NumberOfInputBuffers
                // before any answer is expected. Any failure is swallowed inside, and startup
                // carries on.
                this.SetInputReportBufferSize(false);
                // The wake-up goes out write-only by control transfer. On that path
                // ExchangeInputAndOutputReports replaces the first six report bytes with a fixed
                // header, so the parsed words matter only beyond byte 5.
                string wakeUpCommand = "00 E1 00 00 03";
                this.ExchangeInputAndOutputReports(true, wakeUpCommand, true);
                System.Threading.Thread.Sleep(commandDelay);
                // Each request below is sent with a read. The sleep after it spaces the requests.
                // A request made before the previous read's callback has finished would in any
                // case wait on DeviceFree inside the exchange.
                this.LastCommand = "3A 00 00 3A";   //Get Map Details
                this.ReadAndWriteToDevice(false,this.LastCommand);
                System.Threading.Thread.Sleep(commandDelay);
                this.LastCommand = "32 00 00 32";   //Get TPS Levels
                this.ReadAndWriteToDevice(false, this.LastCommand);
                System.Threading.Thread.Sleep(commandDelay);
                // Fills the four cmd36xxResult buffers and their ValidCmd flags, which
                // SendChannelSetup later depends on.
                this.GetChannelSetup();             //Get channel setup
                System.Threading.Thread.Sleep(2*commandDelay);
                // Tables 1 to 4 land in PC3values.Table1 to Table4. Each table request waits 125
                // ms inside the exchange before its read starts.
                this.LastCommand = "10 00 00 10";   //Get Table 1
                this.ReadAndWriteToDevice(false, this.LastCommand);
                System.Threading.Thread.Sleep(2 * commandDelay);
                this.LastCommand = "10 01 00 11";   //Get Table 2
                this.ReadAndWriteToDevice(false, this.LastCommand);
                System.Threading.Thread.Sleep(2 * commandDelay);
                this.LastCommand = "10 02 00 12";   //Get Table 3
                this.ReadAndWriteToDevice(false, this.LastCommand);
                System.Threading.Thread.Sleep(2 * commandDelay);
                this.LastCommand = "10 03 00 13";   //Get Table 4
                this.ReadAndWriteToDevice(false, this.LastCommand);
                System.Threading.Thread.Sleep(2 * commandDelay);
                this.LastCommand = "14 00 00 14";   //GetNotes
                this.ReadAndWriteToDevice(false, this.LastCommand);
                System.Threading.Thread.Sleep(commandDelay);
                // Polling starts at once, and the timer picks the next of the six Commands entries
                // every 50 ms. A callback that fires while an exchange is still running blocks on
                // DeviceFree until that exchange ends.
                WriteTimer = new System.Threading.Timer(WriteTimerCallBack, null, 0, WriteTimerInterval);   //2.01
                success = true;
                }
            else
                success = false;
          
            // false means the search found no device. Nothing is sent, and a timer left running by
            // an earlier start keeps running.
            return success;
            }
        


      /// <summary>
      /// Requests the setup of channels 0 to 3 one after another. Each answer is decoded by the
      /// matching 36 case of AnalyseData into ChanNType, ChanNTable and, for fuel channels,
      /// CilNTrim. Both callers run this while the polling timer is stopped or paused.
      /// </summary>
      private void GetChannelSetup()
          {
            //Get channel setup
            this.LastCommand = "36 00 00 36";
            this.ReadAndWriteToDevice(false, this.LastCommand);
            // This pause only spaces the sends; each exchange has already waited 38 ms before
            // starting its read.
            System.Threading.Thread.Sleep(WriteTimerInterval);

            this.LastCommand = "36 01 00 37";
            this.ReadAndWriteToDevice(false, this.LastCommand);
            System.Threading.Thread.Sleep(WriteTimerInterval);

            this.LastCommand = "36 02 00 34";
            this.ReadAndWriteToDevice(false, this.LastCommand);
            System.Threading.Thread.Sleep(WriteTimerInterval);

            this.LastCommand = "36 03 00 35";
            this.ReadAndWriteToDevice(false, this.LastCommand);
            System.Threading.Thread.Sleep(WriteTimerInterval);
            }
        


        //read the device will stop, you should stop read/write timers if you want to kill it anyway
        public void StopCommunication()
            {
            // Disposing the timer does not wait for a callback that is already running, so one
            // exchange in flight may still complete after this returns.
            if (this.WriteTimer != null) this.WriteTimer.Dispose();
            this.WriteTimer = null;             //Reads and sends restart no polling after this
            }



        /// <summary>
        /// Returns .dll version number
        /// </summary>
        public string DLLversion
            {
            get
                {
                // The version of this library's assembly, not anything reported by the device.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
            }
        


        /// <summary>
        /// Sets up the read/write to read the Map notes
        /// </summary>
        public string ReadNotes()
            {
            // Polling is paused here, but the field is kept. The non-null check below therefore
            // starts a new timer 350 ms later. After StopCommunication the field is null, and
            // polling stays off.
            if (this.WriteTimer != null) this.WriteTimer.Dispose();
            // A short gap before the request. A poll that still holds the device is waited out on
            // DeviceFree inside the exchange.
            System.Threading.Thread.Sleep(15);
            // Reset before sending, so that a Set left by an earlier notes answer cannot end the
            // wait below early.
            this.NotesRead.Reset();
            this.LastCommand = "14 00 00 14";
            this.ReadAndWriteToDevice(false, this.LastCommand);
            this.NotesRead.WaitOne(1000);           //The answer is analysed on another thread

            if (this.WriteTimer != null) this.WriteTimer = new System.Threading.Timer(ServiceWriteTimer, null, 350, WriteTimerInterval);   //2.01
            // If no complete 771-byte answer arrived within the second, Notes still holds the text
            // from the last successful read, or its initial value.
            return this.PC3values.Notes;
            }
        


        //reads the PC3 for the map details
        public void ReadTable(int TableNumber)
            {
            // Unlike ReadNotes, this returns without waiting for the answer. The table fields
            // update later, on the read callback's thread.
            if (this.WriteTimer != null) this.WriteTimer.Dispose();
            System.Threading.Thread.Sleep(150);
            // Table numbers 1 to 8 map to a second command byte of 0 to 7. Any other number sends
            // nothing, but the method still pauses and restarts polling.
            switch (TableNumber)
                {
                case 1:
                    this.LastCommand = "10 00 00 10";
                    this.ReadAndWriteToDevice(false, this.LastCommand);
                    break;
                case 2:
                    this.LastCommand = "10 01 00 11";
                    this.ReadAndWriteToDevice(false, this.LastCommand);
                    break;
                case 3:
                    this.LastCommand = "10 02 00 12";
                    this.ReadAndWriteToDevice(false, this.LastCommand);
                    break;
                case 4:
                    this.LastCommand = "10 03 00 13";
                    this.ReadAndWriteToDevice(false, this.LastCommand);
                    break;
                case 5:
                    this.LastCommand = "10 04 00 14";
                    this.ReadAndWriteToDevice(false, this.LastCommand);
                    break;
                case 6:
                    this.LastCommand = "10 05 00 15";
                    this.ReadAndWriteToDevice(false, this.LastCommand);
                    break;
                case 7:
                    this.LastCommand = "10 06 00 16";
                    this.ReadAndWriteToDevice(false, this.LastCommand);
                    break;
                case 8:
                    this.LastCommand = "10 07 00 17";
                    this.ReadAndWriteToDevice(false, this.LastCommand);
                    break;
                }

            if (this.WriteTimer != null) this.WriteTimer = new System.Threading.Timer(ServiceWriteTimer, null, 350, WriteTimerInterval);   //2.01
            }
        


        //read and write functions are here to for convinience, if you are talking to any other HID can use this, also also allow you to send command
        // strings easy as the HID class use a reference to a send buffer and a read buffer in order to speed up asynchronise read/write operations
        private void ExchangeInputAndOutputReports(bool writeOnly, string commandString, bool UseControlTransfer)
            {
            // Builds one output report from commandString, writes it and, unless writeOnly is set,
            // starts the asynchronous read of the answer. Byte 0 is the report ID (0), byte 1 is
            // 0, byte 2 is the number of command bytes, and the command starts at byte 3. For
            // example, "22 01 00 23" becomes 00 00 04 22 01 00 23 followed by zeros up to
            // OutputReportByteLength.
            byte[] OutputReportBuffer;
            bool success = false; //assume write failure
            // Wait before the read starts. It is 38 ms by default and longer for the multi-report
            // answers: 140 ms when the first command byte is 0x14 and 125 ms when it is 0x10.
            int ReadTimeout = 38;
            bool readPending = false;               //The read's callback frees the device
            this.DeviceFree.WaitOne();              //One exchange at a time on the device
            try
                {
                // With no device open, both handles are -1 and nothing is sent. The device is
                // still released by the last line.
                if (_ReadHandle != -1 & _WriteHandle != -1)
                    {

                    // A device reporting no output report length gets no write, but the read below
                    // still runs when writeOnly is false.
                    if (this._MyHID.Capabilities.OutputReportByteLength > 0)
                        {
                        OutputReportBuffer = new byte[this._MyHID.Capabilities.OutputReportByteLength];

                        // Words must be separated by single spaces, and each must be valid hex. An
                        // empty word or a bad digit makes Convert.ToInt32 throw, as does a command
                        // with more words than the report has room for. The catch below then drops
                        // the exchange unsent, and the device is released.
                        string[] words = commandString.Split(' ');

                        OutputReportBuffer[0] = 0;
                        OutputReportBuffer[1] = 0;
                        OutputReportBuffer[2] = (byte)words.Length;
                        for (int n = 0; n < words.Length; n++)
                            {
                            int y = Convert.ToInt32(words[n], 16);
                            // A word above FF keeps only its low byte in this cast.
                            OutputReportBuffer[n + 3] = (byte)y;
                            }
                        if (OutputReportBuffer[3] == 0x14) ReadTimeout = 140;

                        if (OutputReportBuffer[3] == 0x10) ReadTimeout = 125;

                        // The control-transfer path writes the fixed header 00 00 E1 00 00 03 into
                        // the first six bytes, whatever commandString held. Bytes past the sixth
                        // keep what the parse put there.
                        if (UseControlTransfer == true)
                            {
                            OutputReportBuffer[0] = 0;
                            OutputReportBuffer[1] = 0;
                            OutputReportBuffer[2] = 0xE1;
                            OutputReportBuffer[3] = 0;
                            OutputReportBuffer[4] = 0;
                            OutputReportBuffer[5] = 3;
                            HID_Test_Application.Hid.OutputReportViaControlTransfer myOutputReportViaControlTransfer = new HID_Test_Application.Hid.OutputReportViaControlTransfer();
                            
                            success = myOutputReportViaControlTransfer.Write(OutputReportBuffer, this._WriteHandle);
                            }
                        else
                            {
                            HID_Test_Application.Hid.OutputReport myOutputReport = new HID_Test_Application.Hid.OutputReport();                                                                        
                            success = myOutputReport.Write(OutputReportBuffer, this._WriteHandle);
                            }
                        }
                    // Write-only exchanges, which the send methods use for every block of data,
                    // end right after the write call and free the device at once.
                    if (writeOnly == false)
                        {
                        // The thread holding DeviceFree sleeps here, so every exchange with a read
                        // occupies the device for at least this delay before its read begins.
                        System.Threading.Thread.Sleep(ReadTimeout);
                        this.ReadInputReport(ref success, commandString);
                        // ReadInputReport starts a read only when the input report length is
                        // positive. The same test decides whether the read callback or the last
                        // line of this method sets DeviceFree.
                        readPending = this._MyHID.Capabilities.InputReportByteLength > 0;
                        }
                    }
                }

            catch (Exception)
                {
                }
            // Also reached after an exception, so a failed parse or write does not leave the
            // device taken.
            if (readPending == false) this.DeviceFree.Set();
            }



        /// <summary>
        ///
        /// </summary>
        /// <param name="ar"></param>
        private void GetInputReportData(IAsyncResult ar, string command)
            {
            // Runs on the thread that completes the asynchronous read. EndInvoke copies back the
            // ref arguments, so InputReportBuffer receives the buffer the read filled and success
            // tells whether the read worked. The device-detected field is updated the same way.
            byte[] InputReportBuffer = new byte[0];
            bool success = false;
            // ReadInputReport passed the delegate itself as the async state; this is how the
            // callback gets it back to call EndInvoke.
            ReadInputReportDelegate MyGetInputReport = (ReadInputReportDelegate)ar.AsyncState;
            MyGetInputReport.EndInvoke(ref this._MyDeviceDetected, ref InputReportBuffer, ref success, ar);

            // A failed read skips the analysis, which leaves every result and value from earlier
            // answers untouched. The device is still released below.
            if ((ar.IsCompleted == true) & (success == true))
                {
                lock (this.DataSeriesString)        //One answer at a time: the results share their buffers
                    this.AnalyseData(InputReportBuffer, command);
                }
            this.DeviceFree.Set();                  //The exchange is over
            }
        


        /// <summary>
        /// Reads the HID
        /// </summary>
        /// <param name="Success"></param>
        private byte[] ReadInputReport(ref bool Success, string command)
            {
            // Room for NumberOfInputBuffers reports, for example 33 × 70 = 2310 bytes for a
            // 33-byte report. Every byte starts as 0xFF, so a report slot the read never filled
            // still begins with 0xFF, and AnalyseData stops counting there.
            byte[] InBuffer = new byte[this._MyHID.Capabilities.InputReportByteLength * this.NumberOfInputBuffers];
            for (int i = 0; i < InBuffer.Length; i++)
                InBuffer[i] = 0xff;

            if (this._MyHID.Capabilities.InputReportByteLength > 0)
                //Set up the Asynchrons read of the HID
                {
                HID_Test_Application.Hid.InputReport MyInputReport = new HID_Test_Application.Hid.InputReport();
                ReadInputReportDelegate InputReportDelegate = new ReadInputReportDelegate(MyInputReport.Read);
                // The command is captured in the lambda, so the answer is analysed against the
                // request that produced it even if LastCommand has changed by the time the read
                // completes. The delegate is passed as the last argument so that the callback can
                // call EndInvoke on it.
                InputReportDelegate.BeginInvoke(this._ReadHandle, this._HIDHandle, this._WriteHandle, ref this._MyDeviceDetected, ref InBuffer, ref Success, new AsyncCallback(ar => GetInputReportData(ar, command)), InputReportDelegate);
                //Reads the Data Asynchronously, and analyses it as the answer to that command
                }
            return InBuffer;
            }



       


        /// <summary>
        /// Searches for the HID
        /// </summary>
        /// <returns></returns>
        private bool FindTheHid()
            {
            // Searches the listed HID devices for vendor 0x10B6 and product 0x0001, keeps a query
            // handle on the first match, and opens that device's read and write handles. The
            // result is both stored and returned. Every exception is swallowed, which leaves the
            // detected flag and handles as far as the search got.
            bool DevicePresent = false;
            // At most 128 device paths are examined.
            String[] DevicePathName = new String[128];

            System.Guid hidGuid;
            int MemberIndex = 0;
            Int16 myProductId = 0;
            Int16 myVendorId = 0;
            int Result = 0;
            HID_Test_Application.FileIOApiDeclarations.SECURITY_ATTRIBUTES mySecurityAttributes = default(HID_Test_Application.FileIOApiDeclarations.SECURITY_ATTRIBUTES);
            mySecurityAttributes.lpSecurityDescriptor = 0;
            mySecurityAttributes.bInheritHandle = Convert.ToInt32(true);
            // nLength must be the marshalled size of the struct for the Win32 file calls to accept
            // it. The same attributes are reused for every CreateFile call here.
            mySecurityAttributes.nLength = Marshal.SizeOf(mySecurityAttributes);

            bool ReadHandleSuccess = false;

            try
                {
                hidGuid = Guid.Empty;


                // Cleared first, so that a failed search reports no device even if an earlier
                // search succeeded.
                this._MyDeviceDetected = false;
                //The handles of an earlier search are closed before new ones are opened.
                HID_Test_Application.FileIOApiDeclarations.CloseHandle(this._HIDHandle);
                HID_Test_Application.FileIOApiDeclarations.CloseHandle(this._ReadHandle);
                HID_Test_Application.FileIOApiDeclarations.CloseHandle(this._WriteHandle);
                // -1 marks a handle as not open. The match loop and ExchangeInputAndOutputReports
                // both test for it.
                this._HIDHandle = this._ReadHandle = this._WriteHandle = -1;
                myVendorId = 0x10B6;
                myProductId = 0x0001;

                // The HID class GUID from which FindDeviceFromGuid lists the device paths.
                HID_Test_Application.HidApiDeclarations.HidD_GetHidGuid(ref hidGuid);

                DevicePresent = this._MyDeviceManagement.FindDeviceFromGuid(hidGuid, ref DevicePathName);

                if (DevicePresent)
                    {
                    do
                        {
                        // Opened with access 0, which is enough to query attributes without read
                        // or write rights.
                        this._HIDHandle = HID_Test_Application.FileIOApiDeclarations.CreateFile(DevicePathName[MemberIndex], 0, (HID_Test_Application.FileIOApiDeclarations.FILE_SHARE_READ | HID_Test_Application.FileIOApiDeclarations.FILE_SHARE_WRITE), ref mySecurityAttributes, HID_Test_Application.FileIOApiDeclarations.OPEN_EXISTING, 0, 0);
                        if (this._HIDHandle != -1)
                            {
                            // HidD_GetAttributes expects Size to be set to the struct's marshalled
                            // size before the call.
                            this._MyHID.DeviceAttributes.Size = Marshal.SizeOf(this._MyHID.DeviceAttributes);
                            Result = HID_Test_Application.HidApiDeclarations.HidD_GetAttributes(this._HIDHandle, ref this._MyHID.DeviceAttributes);
                            if (Result != 0)
                                {
                                // Only the exact vendor and product pair is accepted. Any other
                                // device's handle, or one whose attributes could not be read, is
                                // closed, and the loop moves on.
                                if ((this._MyHID.DeviceAttributes.VendorID == myVendorId) & (this._MyHID.DeviceAttributes.ProductID == myProductId))
                                    {
                                    this._MyDeviceDetected = true;
                                    this._MyDevicePathName = DevicePathName[MemberIndex];
                                    }
                                else
                                    {
                                    this._MyDeviceDetected = false;
                                    Result = HID_Test_Application.FileIOApiDeclarations.CloseHandle(this._HIDHandle);
                                    }
                                }
                            else
                                {
                                this._MyDeviceDetected = false;
                                Result = HID_Test_Application.FileIOApiDeclarations.CloseHandle(this._HIDHandle);
                                }
                            }


                        // The loop ends at the first match or after all 128 path slots.
                        MemberIndex = MemberIndex + 1;
                        } while (!((this._MyDeviceDetected == true) | (MemberIndex == DevicePathName.Length)));
                    }


                // _HIDHandle stays open on the matched device and is used for the capabilities
                // query.
                if (this._MyDeviceDetected == true)
                    {
                    ReadHandleSuccess = true;
                    this._MyHID.Capabilities = this._MyHID.GetDeviceCapabilities(this._HIDHandle);
                    if (ReadHandleSuccess == true)
                        {
                        this.HIDUsage = this._MyHID.GetHIDUsage(this._MyHID.Capabilities);

                        // The read handle is opened overlapped for the asynchronous reads. If it
                        // fails, _ExclusiveAccess is set and no write handle is opened, so both
                        // report handles stay unusable for exchanges.
                        this._ReadHandle = HID_Test_Application.FileIOApiDeclarations.CreateFile(this._MyDevicePathName, HID_Test_Application.FileIOApiDeclarations.GENERIC_READ, (HID_Test_Application.FileIOApiDeclarations.FILE_SHARE_READ | HID_Test_Application.FileIOApiDeclarations.FILE_SHARE_WRITE), ref mySecurityAttributes, HID_Test_Application.FileIOApiDeclarations.OPEN_EXISTING, HID_Test_Application.FileIOApiDeclarations.FILE_FLAG_OVERLAPPED, 0);

                        if (this._ReadHandle == -1)
                            this._ExclusiveAccess = true;
                        else
                            {
                            this._WriteHandle = HID_Test_Application.FileIOApiDeclarations.CreateFile(this._MyDevicePathName, HID_Test_Application.FileIOApiDeclarations.GENERIC_WRITE, (HID_Test_Application.FileIOApiDeclarations.FILE_SHARE_READ | HID_Test_Application.FileIOApiDeclarations.FILE_SHARE_WRITE), ref mySecurityAttributes, HID_Test_Application.FileIOApiDeclarations.OPEN_EXISTING, 0, 0);
                            }

                        this._MyHID.FlushQueue(this._ReadHandle);

                        }
                    }
                }
            catch (Exception)
                {
                }
            // Returns the field rather than the local DevicePresent, which only says whether any
            // HID paths were listed.
            return _MyDeviceDetected;
            }
        


        /// <summary>
        /// Takes a set of bytes, and ANALYSES THEM
        /// </summary>
        /// <param name="InBuffer"></param>
        private void AnalyseData(byte[] InBuffer, string command)
            {
            // Decodes one read buffer as the answer to command. The buffer is cut into 33-byte
            // reports, with the report number first. In each report, byte 2 is the payload length
            // and the payload starts at byte 3, so a report carries at most 30 bytes. The first
            // report of an answer is recognised by byte 3 equalling the command code. Later
            // reports are appended while the result buffer is partly filled, and the result counts
            // only when the buffer is filled exactly.
            int result;
            string results = string.Empty;
            // Integer division drops a trailing partial report; for example, 2310 bytes give 70
            // reports.
            int NumberOfReports = InBuffer.Length / 33;
            byte[,] DecodedData = new byte[NumberOfReports, 33]; //Report Length = 33, including report number
            int resultPointer = 0; //points to memory for longer strings
            int i;

            for (i = 0; i < NumberOfReports; i++)
                {
                for (int j = 0; j < 33; j++)
                    {
                    DecodedData[i, j] = InBuffer[i * 33 + j];
                    }
                // 0xFF in the first byte marks a slot the read did not fill, so counting stops
                // there. An answer of 25 reports, for instance, leaves NumberOfReports at 25.
                if (DecodedData[i, 0] == 0xff)
                    {
                    NumberOfReports = i;
                    break;
                    }
                }
            if (DataSeriesString.Length > 80000)   //Keep the log small
                DataSeriesString.Clear();
            //A result counts only when this answer fills it; the channel setups stay valid for SendChannelSetup.
            this.ValidCmd04Result = this.ValidCmd10Result = this.ValidCmd14Result = this.ValidCmd20Result = this.ValidCmd22Result = false;
            this.ValidCmd30Result = this.ValidCmd32Result = this.ValidCmd34Result = this.ValidCmd38Result = this.ValidCmd3AResult = this.ValidCmd3CResult = false;
            // Each case follows the same pattern. It collects the payload into its result buffer
            // and breaks without touching PC3values if the buffer was not filled exactly.
            // Otherwise it decodes fields and logs the bytes as hex. A command string with no case
            // here is read but changes nothing.
            switch (command)
                {
                case "04 00 00 04":
                    results = string.Empty;
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        // A report counts if it starts the answer (byte 3 is 0x04) or continues
                        // one already begun. resultPointer is above 0 only after a starting report
                        // has been taken.
                        if ((DecodedData[i, 3] == 0x04) ||
                            ((resultPointer > 0) && (resultPointer < this.cmd04Result.Length)))
                            {
                            // Copies the payload including the echoed command code, which becomes
                            // cmd04Result[0].
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd04Result[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == this.cmd04Result.Length)
                                {
                                // Pushing i past the end stops the outer loop once the buffer is
                                // full, so any reports after that are ignored.
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd04Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd04Result == false)
                        break;

                    // X2 gives two hex digits per byte; 0x0A is written as "0A ".
                    for (int i4 = 0; i4 < this.cmd04Result.Length; i4++)
                       results = results + this.cmd04Result[i4].ToString("X2") + " ";
                    DataSeriesString.AppendLine("Command 04 00 00 04");
                    DataSeriesString.AppendLine(results);
                    break;

                case "10 00 00 10":
                    results = string.Empty;
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x10) ||
                            ((resultPointer > 0) && (resultPointer < this.cmd10Result.Length)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                // Each raw table byte is shifted down by 100 into an sbyte: raw
                                // 100 becomes 0, raw 95 becomes -5, and raw 200 becomes 100. The
                                // first payload byte is the echoed 0x10, stored as 16 - 100 = -84.
                                this.cmd10Result[resultPointer] = (sbyte)(DecodedData[i, j + 3] - 100);
                                resultPointer++;
                                }
                            if (resultPointer == this.cmd10Result.Length)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd10Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd10Result == false)
                        break;
                    // The 714 collected values become 711 table entries. The first two values and
                    // the last one are removed, so Table1[0] comes from cmd10Result[2]. This
                    // matches the 711-value layout SendTable writes.
                    this.PC3values.Table1.Clear();
                    this.PC3values.Table1.AddRange(this.cmd10Result);
                    this.PC3values.Table1.RemoveRange(0, 2);
                    this.PC3values.Table1.RemoveAt(this.PC3values.Table1.Count - 1);
                    this.PC3values.IntTable1.Initialize();
                    // Table1Count records the 711 entries, and IntTable1 receives the same values
                    // widened to int for callers to edit.
                    this.PC3values.Table1Count = this.PC3values.Table1.Count;
                    for (i = 0; i < this.PC3values.Table1.Count; i++)
                        this.PC3values.IntTable1[i] = this.PC3values.Table1[i];

                    break;

                // Decoded like table 1, into Table2 and IntTable2. All four table cases share
                // cmd10Result and ValidCmd10Result, so only the lock around AnalyseData keeps two
                // table answers apart.
                case "10 01 00 11":
                    results = string.Empty;
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x10) ||
                            ((resultPointer > 0) && (resultPointer < cmd10Result.Length)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd10Result[resultPointer] = (sbyte)(DecodedData[i, j + 3] - 100);
                                resultPointer++;
                                }
                            if (resultPointer == this.cmd10Result.Length)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd10Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd10Result == false)
                        break;

                    this.PC3values.Table2.Clear();
                    this.PC3values.Table2.AddRange(this.cmd10Result);
                    this.PC3values.Table2.RemoveRange(0, 2);
                    this.PC3values.Table2.RemoveAt(this.PC3values.Table2.Count - 1);
                    this.PC3values.Table2Count = this.PC3values.Table2.Count;
                    for (i = 0; i < this.PC3values.Table2.Count; i++)
                        this.PC3values.IntTable2[i] = this.PC3values.Table2[i];

                    break;

                // Table 3, decoded like table 1 into Table3 and IntTable3.
                case "10 02 00 12":
                    results = string.Empty;
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x10) ||
                            ((resultPointer > 0) && (resultPointer < cmd10Result.Length)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd10Result[resultPointer] = (sbyte)(DecodedData[i, j + 3] - 100);
                                resultPointer++;
                                }
                            if (resultPointer == cmd10Result.Length)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd10Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd10Result == false)
                        break;

                    this.PC3values.Table3.Clear();
                    this.PC3values.Table3.AddRange(this.cmd10Result);
                    this.PC3values.Table3.RemoveRange(0, 2);
                    this.PC3values.Table3.RemoveAt(this.PC3values.Table3.Count - 1);
                    this.PC3values.Table3Count = this.PC3values.Table3.Count;
                    for (i = 0; i < this.PC3values.Table3.Count; i++)
                        this.PC3values.IntTable3[i] = this.PC3values.Table3[i];

                    break;

                // Table 4, decoded like table 1 into Table4 and IntTable4.
                case "10 03 00 13":
                    results = string.Empty;
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x10) ||
                            ((resultPointer > 0) && (resultPointer < cmd10Result.Length)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd10Result[resultPointer] = (sbyte)(DecodedData[i, j + 3] - 100);
                                resultPointer++;
                                }
                            if (resultPointer == cmd10Result.Length)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd10Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd10Result == false)
                        break;

                    this.PC3values.Table4.Clear();
                    this.PC3values.Table4.AddRange(this.cmd10Result);
                    this.PC3values.Table4.RemoveRange(0, 2);
                    this.PC3values.Table4.RemoveAt(this.PC3values.Table4.Count - 1);
                    this.PC3values.Table4Count = this.PC3values.Table4.Count;
                    for (i = 0; i < this.PC3values.Table4.Count; i++)
                        this.PC3values.IntTable4[i] = this.PC3values.Table4[i];

                    break;

                case "14 00 00 14":
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        // Notes answers start with 0x14 and fill all 771 bytes of cmd14Result over
                        // at least 26 reports.
                        if ((DecodedData[i, 3] == 0x14) ||
                            ((resultPointer > 0) && (resultPointer < this.cmd14Result.Length)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd14Result[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == this.cmd14Result.Length)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd14Result = true;
                                }
                            }
                        }
                    // This return and the break below both end the analysis with Notes unchanged
                    // and NotesRead not set, so ReadNotes waits out its full second.
                    if (resultPointer > 0 && (this.ValidCmd14Result == false))
                       return;//only break to save time if we have received a packet
                    if (this.ValidCmd14Result == false)
                       break;

                    // The text skips the first two bytes, the first of which is the echoed 0x14,
                    // so 769 characters are built. Each byte is taken as the code point of the
                    // same number, from 0 to 255.
                    for (int i14 = 2; i14 < this.cmd14Result.Length; i14++)
                        {
                        string tempChar = char.ConvertFromUtf32(this.cmd14Result[i14]);
                        results = results + tempChar;
                        }
                    this.PC3Values.Notes = results;
                    // Wakes ReadNotes. This happens only after a complete 771-byte answer.
                    this.NotesRead.Set();

                    break;

                case "20 00 00 20":
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x20) ||
                            ((resultPointer > 0) && (resultPointer < 15)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd20Result[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == 15)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd20Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd20Result == false)
                        break;
                    for (int i20 = 0; i20 < 15; i20++)
                        results = results + this.cmd20Result[i20].ToString("X2") + " ";
                    // The TPS value is little-endian in bytes 2 and 3: [2]=0x34 and [3]=0x12 give
                    // 0x1234 = 4660.
                    result = this.cmd20Result[3] * 256;
                    result = result + this.cmd20Result[2];
                    this.PC3values.TpsValue = result;
                    // The percent uses the limits from the 32 answer and is updated only when the
                    // open limit is above the closed one. With closed 200, open 1000 and value
                    // 600, it is (400 × 100) / 800 = 50. A value below closed gives a negative
                    // percent, and one above open gives more than 100.
                    if ((this.PC3values.TpsOpen - this.PC3values.TpsClosed) > 0)
                        this.PC3values.TpsValuePercent = ((this.PC3values.TpsValue - this.PC3values.TpsClosed) * 100 / (this.PC3values.TpsOpen - this.PC3values.TpsClosed));
                    DataSeriesString.AppendLine("Command 20 00 00 20");
                    DataSeriesString.AppendLine(results);
                    break;

                case "22 00 00 22":
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x22) ||
                            ((resultPointer > 0) && (resultPointer < 13)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd22Result[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == 13)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd22Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd22Result == false)
                        break;
                    for (int i22 = 0; i22 < 13; i22++)
                        results = results + this.cmd22Result[i22].ToString("X2") + " ";
                    // RPM is little-endian in bytes 4 and 5: [4]=0xDC and [5]=0x05 give 1500.
                    this.PC3values.Chan1_RPM = this.cmd22Result[5] * 256;
                    this.PC3values.Chan1_RPM = this.PC3values.Chan1_RPM + this.cmd22Result[4];
                    // Times are 16-bit counts scaled by 3.261E-6 and then by 1000, so a count of
                    // 1000 gives 3.261. The duty cycles are the IN and OUT times as a rounded
                    // percentage of the period; 1.5 of 6 gives 25. A zero period makes the double
                    // division yield NaN or infinity rather than throw.
                    this.PC3values.Chan1_INtime = ((this.cmd22Result[7] * 256) + this.cmd22Result[6]) * 3.261E-6 * 1000;
                    this.PC3values.Chan1_OUTtime = ((this.cmd22Result[9] * 256) + this.cmd22Result[8]) * 3.261E-6 * 1000;
                    this.PC3values.Chan1_Period = ((this.cmd22Result[11] * 256) + this.cmd22Result[10]) * 3.261E-6 * 1000;
                    this.PC3values.Chan1_INDutyCycle = Math.Round(this.PC3values.Chan1_INtime * 100 / this.PC3values.Chan1_Period);
                    this.PC3values.Chan1_OUTDutyCycle = Math.Round(this.PC3values.Chan1_OUTtime * 100 / this.PC3values.Chan1_Period);
                    // Fuel change is byte 3 less 100: 95 gives -5 and 110 gives 10.
                    this.PC3values.Chan1_FuelChange = this.cmd22Result[3] - 100;
                    DataSeriesString.AppendLine("Command 22 00 00 22");
                    DataSeriesString.AppendLine(results);
                    break;

                // Channel 2, decoded like channel 1. All four channel cases share cmd22Result and
                // ValidCmd22Result.
                case "22 01 00 23":
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x22) ||
                            ((resultPointer > 0) && (resultPointer < 13)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd22Result[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == 13)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd22Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd22Result == false)
                        break;
                    for (int i22 = 0; i22 < 13; i22++)
                        results = results + this.cmd22Result[i22].ToString("X2") + " ";
                    this.PC3values.Chan2_RPM = this.cmd22Result[5] * 256;
                    this.PC3values.Chan2_RPM = this.PC3values.Chan2_RPM + this.cmd22Result[4];
                    this.PC3values.Chan2_INtime = ((this.cmd22Result[7] * 256) + this.cmd22Result[6]) * 3.261E-6 * 1000;
                    this.PC3values.Chan2_OUTtime = ((this.cmd22Result[9] * 256) + this.cmd22Result[8]) * 3.261E-6 * 1000;
                    this.PC3values.Chan2_Period = ((this.cmd22Result[11] * 256) + this.cmd22Result[10]) * 3.261E-6 * 1000;
                    this.PC3values.Chan2_INDutyCycle = Math.Round(this.PC3values.Chan2_INtime * 100 / this.PC3values.Chan2_Period);
                    this.PC3values.Chan2_OUTDutyCycle = Math.Round(this.PC3values.Chan2_OUTtime * 100 / this.PC3values.Chan2_Period);
                    this.PC3values.Chan2_FuelChange = this.cmd22Result[3] - 100;
                    DataSeriesString.AppendLine("Command 22 00 00 22");
                    DataSeriesString.AppendLine(results);
                    break;

                // Channel 3, decoded like channel 1 into the Chan3 fields.
                case "22 02 00 20":
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x22) ||
                            ((resultPointer > 0) && (resultPointer < 13)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd22Result[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == 13)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd22Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd22Result == false)
                        break;
                    for (int i22 = 0; i22 < 13; i22++)
                        results = results + this.cmd22Result[i22].ToString("X2") + " ";
                    this.PC3values.Chan3_RPM = this.cmd22Result[5] * 256;
                    this.PC3values.Chan3_RPM = this.PC3values.Chan3_RPM + this.cmd22Result[4];
                    this.PC3values.Chan3_INtime = ((this.cmd22Result[7] * 256) + this.cmd22Result[6]) * 3.261E-6 * 1000;
                    this.PC3values.Chan3_OUTtime = ((this.cmd22Result[9] * 256) + this.cmd22Result[8]) * 3.261E-6 * 1000;
                    this.PC3values.Chan3_Period = ((this.cmd22Result[11] * 256) + this.cmd22Result[10]) * 3.261E-6 * 1000;
                    this.PC3values.Chan3_INDutyCycle = Math.Round(this.PC3values.Chan3_INtime * 100 / this.PC3values.Chan3_Period);
                    this.PC3values.Chan3_OUTDutyCycle = Math.Round(this.PC3values.Chan3_OUTtime * 100 / this.PC3values.Chan3_Period);
                    this.PC3values.Chan3_FuelChange = this.cmd22Result[3] - 100;
                    DataSeriesString.AppendLine("Command 22 00 00 22");
                    DataSeriesString.AppendLine(results);
                    break;

                // Channel 4, decoded like channel 1 into the Chan4 fields.
                case "22 03 00 21":
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x22) ||
                            ((resultPointer > 0) && (resultPointer < 13)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd22Result[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == 13)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd22Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd22Result == false)
                        break;
                    for (int i22 = 0; i22 < 13; i22++)
                        results = results + this.cmd22Result[i22].ToString("X2") + " ";
                    this.PC3values.Chan4_RPM = this.cmd22Result[5] * 256;
                    this.PC3values.Chan4_RPM = this.PC3values.Chan4_RPM + this.cmd22Result[4];
                    this.PC3values.Chan4_INtime = ((this.cmd22Result[7] * 256) + this.cmd22Result[6]) * 3.261E-6 * 1000;
                    this.PC3values.Chan4_OUTtime = ((this.cmd22Result[9] * 256) + this.cmd22Result[8]) * 3.261E-6 * 1000;
                    this.PC3values.Chan4_Period = ((this.cmd22Result[11] * 256) + this.cmd22Result[10]) * 3.261E-6 * 1000;
                    this.PC3values.Chan4_INDutyCycle = Math.Round(this.PC3values.Chan4_INtime * 100 / this.PC3values.Chan4_Period);
                    this.PC3values.Chan4_OUTDutyCycle = Math.Round(this.PC3values.Chan4_OUTtime * 100 / this.PC3values.Chan4_Period);
                    this.PC3values.Chan4_FuelChange = this.cmd22Result[3] - 100;
                    DataSeriesString.AppendLine("Command 22 00 00 22");
                    DataSeriesString.AppendLine(results);
                    break;

                // The 24 answer is decoded exactly like the 20 answer, into the same cmd20Result
                // buffer, ValidCmd20Result flag and TpsValue fields. Only its starting byte, 0x24,
                // differs.
                case "24 00 00 24":
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x24) ||
                            ((resultPointer > 0) && (resultPointer < 15)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd20Result[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == 15)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd20Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd20Result == false)
                        break;
                    for (int i20 = 0; i20 < 15; i20++)
                        results = results + this.cmd20Result[i20].ToString("X2") + " ";
                    result = this.cmd20Result[3] * 256;
                    result = result + this.cmd20Result[2];
                    this.PC3values.TpsValue = result;
                    if ((this.PC3values.TpsOpen - this.PC3values.TpsClosed) > 0)
                        this.PC3values.TpsValuePercent = ((this.PC3values.TpsValue - this.PC3values.TpsClosed) * 100 / (this.PC3values.TpsOpen - this.PC3values.TpsClosed));
                    DataSeriesString.AppendLine("Command 24 00 00 24");
                    DataSeriesString.AppendLine(results);
                    break;

                // Only logged; no PC3values field is set from this answer.
                case "30 00 00 30":
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x30) ||
                            ((resultPointer > 0) && (resultPointer < this.cmd30Result.Length)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd30Result[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == this.cmd30Result.Length)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd30Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd30Result == false)
                        break;

                    for (int i30 = 0; i30 < this.cmd30Result.Length; i30++)
                        results = results + this.cmd30Result[i30].ToString("X2") + " ";
                    DataSeriesString.AppendLine("Command 30 00 00 30");
                    DataSeriesString.AppendLine(results);
                    break;

                case "32 00 00 32":
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x32) ||
                            ((resultPointer > 0) && (resultPointer < this.cmd32Result.Length)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd32Result[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == this.cmd32Result.Length)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd32Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd32Result == false)
                        break;
                    for (int i32 = 0; i32 < this.cmd32Result.Length; i32++)
                        results = results + this.cmd32Result[i32].ToString("X2") + " ";
                    // The open limit comes from bytes 18 and 19 and the closed limit from bytes 2
                    // and 3, both little-endian. For example, [18]=0xE8 and [19]=0x03 give TpsOpen
                    // = 1000.
                    result = this.cmd32Result[19] * 256;
                    result = result + this.cmd32Result[18];
                    this.PC3values.TpsOpen = result;
                    result = this.cmd32Result[3] * 256;
                    result = result + this.cmd32Result[2];
                    this.PC3values.TpsClosed = result;
                    DataSeriesString.AppendLine("Command 32 00 00 32");
                    DataSeriesString.AppendLine(results);
                    break;

                // The eight 34 answers are only logged, and all of them go into cmd34Result.
                case "34 00 00 34":
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x34) ||
                            ((resultPointer > 0) && (resultPointer < this.cmd34Result.Length)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd34Result[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == this.cmd34Result.Length)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd34Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd34Result == false)
                        break;
                    for (int i34 = 0; i34 < this.cmd34Result.Length; i34++)
                        results = results + this.cmd34Result[i34].ToString("X2") + " ";
                    DataSeriesString.AppendLine("Command 34 00 00 34");
                    DataSeriesString.AppendLine(results);
                    break;

                case "34 01 00 35":
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x34) ||
                            ((resultPointer > 0) && (resultPointer < this.cmd34Result.Length)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd34Result[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == this.cmd34Result.Length)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd34Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd34Result == false)
                        break;
                    for (int i34 = 0; i34 < this.cmd34Result.Length; i34++)
                        results = results + this.cmd34Result[i34].ToString("X2") + " ";
                    DataSeriesString.AppendLine("Command 34 01 00 35");
                    DataSeriesString.AppendLine(results);
                    break;

                case "34 02 00 36":
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x34) ||
                            ((resultPointer > 0) && (resultPointer < this.cmd34Result.Length)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd34Result[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == this.cmd34Result.Length)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd34Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd34Result == false)
                        break;
                    for (int i34 = 0; i34 < this.cmd34Result.Length; i34++)
                        results = results + this.cmd34Result[i34].ToString("X2") + " ";
                    DataSeriesString.AppendLine("Command 34 02 00 36");
                    DataSeriesString.AppendLine(results);
                    break;

                case "34 03 00 37":
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x34) ||
                            ((resultPointer > 0) && (resultPointer < this.cmd34Result.Length)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd34Result[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == this.cmd34Result.Length)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd34Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd34Result == false)
                        break;
                    for (int i34 = 0; i34 < this.cmd34Result.Length; i34++)
                        results = results + this.cmd34Result[i34].ToString("X2") + " ";
                    DataSeriesString.AppendLine("Command 34 03 00 37");
                    DataSeriesString.AppendLine(results);
                    break;

                case "34 04 00 30":
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x34) ||
                            ((resultPointer > 0) && (resultPointer < this.cmd34Result.Length)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd34Result[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == this.cmd34Result.Length)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd34Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd34Result == false)
                        break;
                    for (int i34 = 0; i34 < this.cmd34Result.Length; i34++)
                        results = results + this.cmd34Result[i34].ToString("X2") + " ";
                    DataSeriesString.AppendLine("Command 34 04 00 30");
                    DataSeriesString.AppendLine(results);
                    break;

                case "34 05 00 31":
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x34) ||
                            ((resultPointer > 0) && (resultPointer < this.cmd34Result.Length)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd34Result[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == this.cmd34Result.Length)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd34Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd34Result == false)
                        break;
                    for (int i34 = 0; i34 < this.cmd34Result.Length; i34++)
                        results = results + this.cmd34Result[i34].ToString("X2") + " ";
                    DataSeriesString.AppendLine("Command 34 05 00 31");
                    DataSeriesString.AppendLine(results);
                    break;

                case "34 06 00 32":
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x34) ||
                            ((resultPointer > 0) && (resultPointer < this.cmd34Result.Length)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd34Result[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == this.cmd34Result.Length)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd34Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd34Result == false)
                        break;
                    for (int i34 = 0; i34 < this.cmd34Result.Length; i34++)
                        results = results + this.cmd34Result[i34].ToString("X2") + " ";
                    DataSeriesString.AppendLine("Command 34 06 00 32");
                    DataSeriesString.AppendLine(results);
                    break;

                case "34 07 00 33":
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x34) ||
                            ((resultPointer > 0) && (resultPointer < this.cmd34Result.Length)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd34Result[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == this.cmd34Result.Length)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd34Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd34Result == false)
                        break;
                    for (int i34 = 0; i34 < this.cmd34Result.Length; i34++)
                        results = results + this.cmd34Result[i34].ToString("X2") + " ";
                    DataSeriesString.AppendLine("Command 34 07 00 33");
                    DataSeriesString.AppendLine(results);
                    break;

                case "36 00 00 36":
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x36) ||
                            ((resultPointer > 0) && (resultPointer < 0x13)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd3600Result[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == 0x13)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd3600Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd3600Result == false)
                        break;
                    for (int i36 = 0; i36 < 0x13; i36++)
                        results = results + this.cmd3600Result[i36].ToString("X2") + " ";
                    // Byte 2 picks the channel type: 0 is None, 1 is Fuel 1 and 2 is Ignition. Any
                    // other value leaves Chan1Type as it was.
                    if (cmd3600Result[2] == 0)
                        PC3values.Chan1Type = "None";
                    else if (cmd3600Result[2] == 1)
                        PC3values.Chan1Type = "Fuel 1";
                    else if (cmd3600Result[2] == 2)
                        PC3values.Chan1Type = "Ignition";
                    // The trim is stored doubled and offset by 128. Byte 134 gives (134 - 128) / 2
                    // = 3, and byte 121 gives -7 / 2 = -3, because integer division truncates
                    // toward zero. SendChannelSetup reverses this with trim × 2 + 128.
                    if (PC3values.Chan1Type == "Fuel 1")
                        PC3values.Cil1Trim = (cmd3600Result[4] - 128) / 2;
                    // Byte 3 is kept as the channel's table number.
                    PC3values.Chan1Table = cmd3600Result[3];
                    DataSeriesString.AppendLine("Command 36 00 00 36");
                    DataSeriesString.AppendLine(results);
                    break;

                // Channel 2, decoded like channel 1 into cmd3601Result. The type text set here,
                // Fuel 2, is what the trim test below compares against.
                case "36 01 00 37":
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x36) ||
                            ((resultPointer > 0) && (resultPointer < 0x13)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd3601Result[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == 0x13)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd3601Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd3601Result == false)
                        break;
                    for (int i36 = 0; i36 < 0x13; i36++)
                        results = results + this.cmd3601Result[i36].ToString("X2") + " ";
                    if (cmd3601Result[2] == 0)
                        PC3values.Chan2Type = "None";
                    else if (cmd3601Result[2] == 1)
                        PC3values.Chan2Type = "Fuel 2";
                    else if (cmd3601Result[2] == 2)
                        PC3values.Chan2Type = "Ignition";
                    if (PC3values.Chan2Type == "Fuel 2")
                        PC3values.Cil2Trim = (cmd3601Result[4] - 128) / 2;
                    PC3values.Chan2Table = cmd3601Result[3];
                    DataSeriesString.AppendLine("Command 36 01 00 37");
                    DataSeriesString.AppendLine(results);
                    break;

                // Channel 3, decoded like channel 1 into cmd3602Result, with Fuel 3 as its fuel
                // type text.
                case "36 02 00 34":
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x36) ||
                            ((resultPointer > 0) && (resultPointer < 0x13)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd3602Result[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == 0x13)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd3602Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd3602Result == false)
                        break;
                    for (int i36 = 0; i36 < 0x13; i36++)
                        results = results + this.cmd3602Result[i36].ToString("X2") + " ";
                    if (cmd3602Result[2] == 0)
                        PC3values.Chan3Type = "None";
                    else if (cmd3602Result[2] == 1)
                        PC3values.Chan3Type = "Fuel 3";
                    else if (cmd3602Result[2] == 2)
                        PC3values.Chan3Type = "Ignition";
                    if (PC3values.Chan3Type == "Fuel 3")
                        PC3values.Cil3Trim = (cmd3602Result[4] - 128) / 2;
                    PC3values.Chan3Table = cmd3602Result[3];
                    DataSeriesString.AppendLine("Command 36 02 00 34");
                    DataSeriesString.AppendLine(results);
                    break;

                // Channel 4, decoded like channel 1 into cmd3603Result, with Fuel 4 as its fuel
                // type text.
                case "36 03 00 35":
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x36) ||
                            ((resultPointer > 0) && (resultPointer < 0x13)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd3603Result[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == 0x13)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd3603Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd3603Result == false)
                        break;
                    for (int i36 = 0; i36 < 0x13; i36++)
                        results = results + this.cmd3603Result[i36].ToString("X2") + " ";
                    if (cmd3603Result[2] == 0)
                        PC3values.Chan4Type = "None";
                    else if (cmd3603Result[2] == 1)
                        PC3values.Chan4Type = "Fuel 4";
                    else if (cmd3603Result[2] == 2)
                        PC3values.Chan4Type = "Ignition";
                    if (PC3values.Chan4Type == "Fuel 4")
                        PC3values.Cil4Trim = (cmd3603Result[4] - 128) / 2;
                    PC3values.Chan4Table = cmd3603Result[3];
                    DataSeriesString.AppendLine("Command 36 03 00 35");
                    DataSeriesString.AppendLine(results);
                    break;

                // Only logged; no PC3values field is set from this answer.
                case "38 00 00 38":
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x38) ||
                            ((resultPointer > 0) && (resultPointer < this.cmd38Result.Length)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd38Result[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == this.cmd38Result.Length)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd38Result = true;
                                }
                            }
                        }
                    if (this.ValidCmd38Result == false)
                        break;

                    for (int i30 = 0; i30 < this.cmd38Result.Length; i30++)
                        results = results + this.cmd38Result[i30].ToString("X2") + " ";
                    DataSeriesString.AppendLine("Command 38 00 00 38");
                    DataSeriesString.AppendLine(results);
                    break;

                case "3A 00 00 3A":
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x3A) ||
                            ((resultPointer > 0) && (resultPointer < this.cmd3AResult.Length)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd3AResult[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == this.cmd3AResult.Length)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd3AResult = true;
                                }
                            }
                        }
                    if (this.ValidCmd3AResult == false)
                        break;
                    for (int i30 = 0; i30 < this.cmd3AResult.Length; i30++)
                        results = results + this.cmd3AResult[i30].ToString("X2") + " ";

                    // The serial number is six characters from bytes 2 to 7, then a space, then
                    // the little-endian number in bytes 8 and 9. For example, 0x39 at byte 8 and
                    // 0x30 at byte 9 add " 12345".
                    this.PC3values.serialNumber = string.Empty;
                    for (int i3 = 0; i3 < 6; i3++)
                        this.PC3values.serialNumber = this.PC3values.serialNumber + char.ConvertFromUtf32(this.cmd3AResult[i3 + 2]);
                    this.PC3values.serialNumber = this.PC3values.serialNumber + " " + (this.cmd3AResult[8 + 1] * 256 + this.cmd3AResult[8]).ToString();

                    // The map version comes from byte 16, and the maximum RPM from bytes 70 and
                    // 71, little-endian.
                    this.PC3values.MapVersion = this.cmd3AResult[16];
                    this.PC3values.MapMaxRPM = this.cmd3AResult[70 + 1] * 256 + this.cmd3AResult[70];
                    DataSeriesString.AppendLine("Command 3A 00 00 3A");
                    DataSeriesString.AppendLine(results);
                    break;

                case "3C 00 00 3C":
                    // Only logged, and only when the answer is complete.
                    results = string.Empty;
                    for (i = 0; i < NumberOfReports; i++)
                        {
                        if ((DecodedData[i, 3] == 0x3C) ||
                            ((resultPointer > 0) && (resultPointer < this.cmd3CResult.Length)))
                            {
                            for (int j = 0; j < DecodedData[i, 2]; j++)
                                {
                                this.cmd3CResult[resultPointer] = DecodedData[i, j + 3];
                                resultPointer++;
                                }
                            if (resultPointer == this.cmd3CResult.Length)
                                {
                                i = NumberOfReports;//finish the for loop faster
                                this.ValidCmd3CResult = true;
                                }
                            }
                        }
                    if (this.ValidCmd3CResult == true)
                        {
                        for (int i30 = 0; i30 < this.cmd3CResult.Length; i30++)
                            results = results + this.cmd3CResult[i30].ToString("X2") + " ";
                        DataSeriesString.AppendLine("Command 3C 00 00 3C");
                        DataSeriesString.AppendLine(results);
                        }
                    break;
                }

            }
        


        

        /// <summary>
        /// Sets the driver's input-buffer count on the read handle to NumberOfInputBuffers unless
        /// ReceiveOnly is set, then queries the count. Any exception is swallowed, and the caller
        /// carries on.
        /// </summary>
        private void SetInputReportBufferSize(bool ReceiveOnly)
            {
            try
                {
                if (ReceiveOnly == false)
                    this._MyHID.SetNumberOfInputBuffers(this._ReadHandle, this.NumberOfInputBuffers);
                this.GetInputReportBufferSize();
                }
            catch (Exception)
                {
                }
            }

        /// <summary>
        /// Queries the driver's input-buffer count into a local; exceptions are swallowed.
        /// </summary>
        private void GetInputReportBufferSize()
            {
            int numberOfInputBuffers = 0;

            try
                {
                this._MyHID.GetNumberOfInputBuffers(this._ReadHandle, ref numberOfInputBuffers);
                }
            catch (Exception)
                {
                }
            }
        


        //read and write functions are here to for convinience, if you are talking to any other HID can use this, also also allow you to send command
        // strings easy as the HID class use a reference to a send buffer and a read buffer in order to speed up asynchronise read/write operations
        private void ReadAndWriteToDevice(bool writeOnly, string commandString)
            {
            // Every command in this class except the wake-up goes through here. If the device is
            // not marked detected, one new search is tried first. If the device is still missing,
            // the call does nothing. This path never uses the control-transfer write.
            try
                {

                if (!this._MyDeviceDetected)
                    this._MyDeviceDetected = this.FindTheHid();
                if (this._MyDeviceDetected)
                    this.ExchangeInputAndOutputReports(writeOnly, commandString, false);
                }
            catch (Exception)
                {

                }
            }
        


        /// <summary>
        /// Starts a read and analyses whatever arrives as the answer to LastCommand, without
        /// writing a request first.
        /// </summary>
        private void ServiceReadTimer(object ar)
            {
            bool success = true;				//                   Timer class handler    2.01
            this.ReadInputReport(ref success, this.LastCommand);
            }
        


        /// <summary>
        /// Runs on a thread-pool thread every WriteTimerInterval.
        /// </summary>
        private void ServiceWriteTimer(object ar)
            {		//   Handles Write Timer Service Routine.			2.01
            this.LastCommand = Commands[this.CommandPointer];
            // The pointer advances before the exchange, so a callback blocked on DeviceFree
            // already holds its command and the next callback takes the following one. At pointer
            // 5, the callback sends 22 03 00 21 and the pointer wraps to 0.
            if (++this.CommandPointer == Commands.Length) this.CommandPointer = 0;
            this.ReadAndWriteToDevice(false, this.LastCommand);
            }
        


        /// <summary>
        /// Writes PC3Values.Notes to the device as the write-only header 15 00 00 15, followed by
        /// 771 bytes in 5-byte reports. Polling is paused during the upload and restarts 350 ms
        /// later if it was running.
        /// </summary>
        public void SendNotes()
            {
            if (this.WriteTimer != null) this.WriteTimer.Dispose();		//Stop the data requests. We consider the PC3 very busy for the next command.
            System.Threading.Thread.Sleep(15);
            string strOutputReport;
            // Exactly 771 bytes are sent: shorter notes are padded with zero characters, and
            // longer notes are cut off.
            char[] NotesToWrite = new char[771];
            char[] tempChar = this.PC3Values.Notes.ToCharArray();

            // Characters above 255 become '?', because Convert.ToByte below throws for them.
            for (int n = 0; n < (tempChar.Length) && n < NotesToWrite.Length; n++)
                NotesToWrite[n] = tempChar[n] > 255 ? '?' : tempChar[n];    //The PC3 keeps 771 notes of one byte each
            this.LastCommand = "15 00 00 15";
            this.ReadAndWriteToDevice(true, this.LastCommand);
            // Each block below is a separate write-only exchange; no answer is read until polling
            // resumes.
            System.Threading.Thread.Sleep(5);
            // 771 / 5 = 154 reports carry bytes 0 to 769, five per report. Each byte is written as
            // unpadded hex (0x0A as "A"), which ExchangeInputAndOutputReports parses back. Byte
            // 770 is sent on its own below.
            for (int i = 0; i < (771 / 5); i++)
                {
                strOutputReport = Convert.ToByte(NotesToWrite[i * 5]).ToString("X") + " " + Convert.ToByte(NotesToWrite[(i * 5) + 1]).ToString("X") + " " + Convert.ToByte(NotesToWrite[(i * 5) + 2]).ToString("X") + " " + Convert.ToByte(NotesToWrite[(i * 5) + 3]).ToString("X") + " " + Convert.ToByte(NotesToWrite[(i * 5) + 4]).ToString("X");

                this.ReadAndWriteToDevice(true, strOutputReport);
                }
            strOutputReport = Convert.ToByte(NotesToWrite[770]).ToString("X");
            this.ReadAndWriteToDevice(true, strOutputReport);

            if (this.WriteTimer != null) this.WriteTimer = new System.Threading.Timer(ServiceWriteTimer, null, 350, WriteTimerInterval);   //2.01
            }
        


        /// <summary>
        /// For each channel whose last 36 answer was complete, writes a 37 header and then bytes 2
        /// to 17 of its stored setup, with the new trim placed in byte 4. It ends by reading all
        /// four setups back, so that PC3values and the stored buffers show what the device now
        /// holds.
        /// </summary>
        public void SendChannelSetup()
            {
            if (this.WriteTimer != null) this.WriteTimer.Dispose();		//Stop the data requests. We consider the PC3 very busy for the next command.
            System.Threading.Thread.Sleep(15);
            string strOutputReport;

            if (ValidCmd3600Result == true)
                {

                this.LastCommand = "37 00 C8 FF";
                this.ReadAndWriteToDevice(true, this.LastCommand);
                System.Threading.Thread.Sleep(5);
                // The inverse of the decode: a trim of 3 gives 3 × 2 + 128 = 134. The result fits
                // a byte only for trims from -64 to 63.
                cmd3600Result[4] = (byte)((PC3Values.Cil1NewTrim * 2) + 128);
                // 19 / 5 = 3 reports carry bytes 2–6, 7–11 and 12–16, and byte 17 follows on its
                // own. Bytes 0, 1 and 18 are not sent.
                for (int i = 0; i < (19 / 5); i++)
                    {
                    strOutputReport = cmd3600Result[(i * 5) + 2].ToString("X") + " " + cmd3600Result[(i * 5) + 3].ToString("X")
                        + " " + cmd3600Result[(i * 5) + 4].ToString("X") + " " + cmd3600Result[(i * 5) + 5].ToString("X") + " " + cmd3600Result[(i * 5) + 6].ToString("X");//write Fuel Type
                    this.ReadAndWriteToDevice(true, strOutputReport);
                    }
                strOutputReport = cmd3600Result[17].ToString("X");
                this.ReadAndWriteToDevice(true, strOutputReport);
                }

            // Channels 2 to 4 repeat the same steps, each with its own buffer, header and new
            // trim.
            if (ValidCmd3601Result == true)
                {

                this.LastCommand = "37 01 C9 FF";
                this.ReadAndWriteToDevice(true, this.LastCommand);
                System.Threading.Thread.Sleep(5);
                cmd3601Result[4] = (byte)((PC3Values.Cil2NewTrim * 2) + 128);
                for (int i = 0; i < (19 / 5); i++)
                    {
                    strOutputReport = cmd3601Result[(i * 5) + 2].ToString("X") + " " + cmd3601Result[(i * 5) + 3].ToString("X")
                        + " " + cmd3601Result[(i * 5) + 4].ToString("X") + " " + cmd3601Result[(i * 5) + 5].ToString("X") + " " + cmd3601Result[(i * 5) + 6].ToString("X");//write Fuel Type
                    this.ReadAndWriteToDevice(true, strOutputReport);
                    }
                strOutputReport = cmd3601Result[17].ToString("X");
                this.ReadAndWriteToDevice(true, strOutputReport);
                }

            if (ValidCmd3602Result == true)
                {

                this.LastCommand = "37 02 CA FF";
                this.ReadAndWriteToDevice(true, this.LastCommand);
                System.Threading.Thread.Sleep(5);
                cmd3602Result[4] = (byte)((PC3Values.Cil3NewTrim * 2) + 128);
                for (int i = 0; i < (19 / 5); i++)
                    {
                    strOutputReport = cmd3602Result[(i * 5) + 2].ToString("X") + " " + cmd3602Result[(i * 5) + 3].ToString("X")
                        + " " + cmd3602Result[(i * 5) + 4].ToString("X") + " " + cmd3602Result[(i * 5) + 5].ToString("X") + " " + cmd3602Result[(i * 5) + 6].ToString("X");//write Fuel Type
                    this.ReadAndWriteToDevice(true, strOutputReport);
                    }
                strOutputReport = cmd3602Result[17].ToString("X");
                this.ReadAndWriteToDevice(true, strOutputReport);
                }

            if (ValidCmd3603Result == true)
                {

                this.LastCommand = "37 03 CB FF";
                this.ReadAndWriteToDevice(true, this.LastCommand);
                System.Threading.Thread.Sleep(5);
                cmd3603Result[4] = (byte)((PC3Values.Cil4NewTrim * 2) + 128);
                for (int i = 0; i < (19 / 5); i++)
                    {
                    strOutputReport = cmd3603Result[(i * 5) + 2].ToString("X") + " " + cmd3603Result[(i * 5) + 3].ToString("X")
                        + " " + cmd3603Result[(i * 5) + 4].ToString("X") + " " + cmd3603Result[(i * 5) + 5].ToString("X") + " " + cmd3603Result[(i * 5) + 6].ToString("X");//write Fuel Type
                    this.ReadAndWriteToDevice(true, strOutputReport);
                    }
                strOutputReport = cmd3603Result[17].ToString("X");
                this.ReadAndWriteToDevice(true, strOutputReport);
                }
            // The read-back runs while polling is still paused, and it refreshes the four
            // channel-setup flags as well.
            GetChannelSetup();	//Request back data.

            if (this.WriteTimer != null) this.WriteTimer = new System.Threading.Timer(ServiceWriteTimer, null, 350, WriteTimerInterval);   //2.01
            }
        


        /// <summary>
        /// Writes table 1 to 4 as an 11 header followed by its 711 entries in 5-value reports. Any
        /// other number sends nothing, but polling is still paused and restarted.
        /// </summary>
        public void SendTable(int TableNumber)
            {
            if (this.WriteTimer != null) this.WriteTimer.Dispose();		//Stop the data requests. We consider the PC3 very busy for the next command.
            System.Threading.Thread.Sleep(15);
            string strOutputReport;
            switch (TableNumber)
                {
                case 1:
                    this.LastCommand = "11 00 00 11";
                    this.ReadAndWriteToDevice(true, this.LastCommand);
                    System.Threading.Thread.Sleep(5);
                    // IntTable1 is copied back into the sbyte list first, so edits made through
                    // IntTable1 are what gets sent. The cast wraps any value outside -128 to 127.
                    for (int i2 = 0; i2 < this.PC3values.Table1.Count; i2++)
                        this.PC3values.Table1[i2] = (sbyte)this.PC3values.IntTable1[i2];
                    // 711 / 5 = 142 reports carry entries 0 to 709. Each entry is raised by 100
                    // back to its raw byte; -5 becomes 95, written "5F". Entry 710 is sent on its
                    // own below.
                    for (int i = 0; i < (711 / 5); i++)
                        {
                        strOutputReport = (this.PC3values.Table1[(i * 5)] + 100).ToString("X") + " " + (this.PC3values.Table1[(i * 5) + 1] + 100).ToString("X")
                            + " " + (this.PC3values.Table1[(i * 5) + 2] + 100).ToString("X") + " " + (this.PC3values.Table1[(i * 5) + 3] + 100).ToString("X") + " " + (this.PC3values.Table1[(i * 5) + 4] + 100).ToString("X");
                        this.ReadAndWriteToDevice(true, strOutputReport);
                        }
                    strOutputReport = (this.PC3values.Table1[710] + 100).ToString("X");
                    this.ReadAndWriteToDevice(true, strOutputReport);
                    break;

                // Tables 2 to 4 repeat the same steps, each with its own header, lists and
                // IntTable.
                case 2:
                    this.LastCommand = "11 01 00 10";
                    this.ReadAndWriteToDevice(true, this.LastCommand);
                    System.Threading.Thread.Sleep(5);
                    for (int i2 = 0; i2 < this.PC3values.Table2.Count; i2++)
                        this.PC3values.Table2[i2] = (sbyte)this.PC3values.IntTable2[i2];
                    for (int i = 0; i < (711 / 5); i++)
                        {
                        strOutputReport = (this.PC3values.Table2[(i * 5)] + 100).ToString("X") + " " + (this.PC3values.Table2[(i * 5) + 1] + 100).ToString("X")
                            + " " + (this.PC3values.Table2[(i * 5) + 2] + 100).ToString("X") + " " + (this.PC3values.Table2[(i * 5) + 3] + 100).ToString("X") + " " + (this.PC3values.Table2[(i * 5) + 4] + 100).ToString("X");
                        this.ReadAndWriteToDevice(true, strOutputReport);
                        }
                    strOutputReport = (this.PC3values.Table2[710] + 100).ToString("X");
                    this.ReadAndWriteToDevice(true, strOutputReport);
                    break;

                case 3:
                    this.LastCommand = "11 02 00 13";
                    this.ReadAndWriteToDevice(true, this.LastCommand);
                    System.Threading.Thread.Sleep(5);
                    for (int i2 = 0; i2 < this.PC3values.Table3.Count; i2++)
                        this.PC3values.Table3[i2] = (sbyte)this.PC3values.IntTable3[i2];
                    for (int i = 0; i < (711 / 5); i++)
                        {
                        strOutputReport = (this.PC3values.Table3[(i * 5)] + 100).ToString("X") + " " + (this.PC3values.Table3[(i * 5) + 1] + 100).ToString("X")
                            + " " + (this.PC3values.Table3[(i * 5) + 2] + 100).ToString("X") + " " + (this.PC3values.Table3[(i * 5) + 3] + 100).ToString("X") + " " + (this.PC3values.Table3[(i * 5) + 4] + 100).ToString("X");
                        this.ReadAndWriteToDevice(true, strOutputReport);
                        }
                    strOutputReport = (this.PC3values.Table3[710] + 100).ToString("X");
                    this.ReadAndWriteToDevice(true, strOutputReport);
                    break;

                case 4:
                    this.LastCommand = "11 03 00 12";
                    this.ReadAndWriteToDevice(true, this.LastCommand);
                    System.Threading.Thread.Sleep(5);
                    for (int i2 = 0; i2 < this.PC3values.Table4.Count; i2++)
                        this.PC3values.Table4[i2] = (sbyte)this.PC3values.IntTable4[i2];
                    for (int i = 0; i < (711 / 5); i++)
                        {
                        strOutputReport = (this.PC3values.Table4[(i * 5)] + 100).ToString("X") + " " + (this.PC3values.Table4[(i * 5) + 1] + 100).ToString("X")
                            + " " + (this.PC3values.Table4[(i * 5) + 2] + 100).ToString("X") + " " + (this.PC3values.Table4[(i * 5) + 3] + 100).ToString("X") + " " + (this.PC3values.Table4[(i * 5) + 4] + 100).ToString("X");
                        this.ReadAndWriteToDevice(true, strOutputReport);
                        }

                    strOutputReport = (this.PC3values.Table4[710] + 100).ToString("X");

                    this.ReadAndWriteToDevice(true, strOutputReport);

                    break;
                }

            // Polling resumes 350 ms later, but only if it was running before the upload.
            if (this.WriteTimer != null) this.WriteTimer = new System.Threading.Timer(ServiceWriteTimer, null, 350, WriteTimerInterval);   //2.01
            }
        }
    }
