/*
 * Exercises the PwrCmdrV library against a PwrCmdrVUnit whose map info sits at the address its
 * pointer gives, with 30 rows, RPM breakpoints 500 apart, live duty cycles and fuel changes, and
 * tables kept in its Memory. Started runs StartCommunication, which reads the map info and
 * identity into PCV_Values; a polling timer then fills the live values. Tables and notes are read
 * and written through ReadTable, SendTable, ReadNotes and SendNotes, and tests check the encoded
 * bytes in Memory. Dispose stops the library whenever one was made, started or not, and unplugs
 * the unit.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using HID_Test_Application;
using IXVELIA.PowerCommanderV_dll;
using StandInUnits;
using Xunit;

namespace Tests
{
    //PwrCmdrV's jobs, with the stand-in unit plugged in as a calling program would have it.
    public class PwrCmdrVTests : IDisposable
    {
        //The map info lies elsewhere than the library's own request names: the unit's pointer leads there.
        readonly PwrCmdrVUnit Unit = new PwrCmdrVUnit { MapInfoAddress = 0x6200, MapRows = 30, Serial = "PCV000123456", MapVersion = 0x0105, RPM = 3500, TpsPercent = 55.5 };
        PwrCmdrV Library;

        public PwrCmdrVTests()
        {
            // Breakpoints 1000 and 1500 give MAPRPMResolution 500.
            Unit.SetRPMBreakPoints(1000, 1500);
            // The fractions test the rounding: 10.4 gives 10, 20.5 gives 21, -7.5 gives -8 and
            // -0.4 gives 0, so halves go away from zero.
            new[] { 10.4, 20.5, 0, 100 }.CopyTo(Unit.DutyCycle, 0);
            new[] { 2.4, -7.5, 0, -0.4 }.CopyTo(Unit.FuelChange, 0);
            // Table n starts at (n - 1) * 300 in Memory, as later tests show at 300 and 600; the
            // bytes run from 60 to 159.
            for (int i = 0; i < 4 * 300; i++) Unit.Memory[i] = (byte)(60 + i % 100);
            HidUnit.PlugIn(Unit);
        }

        //A library left polling would find the next test's unit and take its answers.
        public void Dispose()
        {
            if (Library != null) Library.StopCommunication();
            HidUnit.Unplug(Unit);
        }

        PwrCmdrVvalues Started()
        {
            Library = new PwrCmdrV();
            Assert.True(Library.StartCommunication());
            return Library.PCV_Values;
        }

        [Fact]
        public void WithoutAUnitThereIsNothingToTalkTo()
        {
            HidUnit.Unplug(Unit);
            Library = new PwrCmdrV();

            Assert.False(Library.DevicePresent);
            Assert.False(Library.StartCommunication());
        }

        [Fact]
        public void DevicePresentWithTheUnitPluggedIn()
        {
            Assert.True(new PwrCmdrV().DevicePresent);
        }

        [Fact]
        public void StartCommunicationReadsTheMapInfoAndTheIdentity()
        {
            PwrCmdrVvalues values = Started();

            Assert.Equal(30, values.MapRows);
            Assert.Equal(500, values.MAPRPMResolution);
            Assert.Equal(0x0105, values.MapVersion);
            Assert.Equal("PCV000123456", values.serialNumber);
            // Diagnostics records the reports the library writes and reads.
            Assert.Contains("An Output report has been written.", values.Diagnostics);
            Assert.Contains("Input report:", values.Diagnostics);
        }

        [Fact]
        public void ThePollingTimerReadsTheLiveValuesRounded()
        {
            PwrCmdrVvalues values = Started();

            //One answer's values are set one after another, RPM first: wait for the last that changes too.
            Assert.True(Wait.Until(() => values.RPM == 3500 && values.Chan1_FuelChange == -8));
            // 55.5 shows as 55, although 20.5 among the duty cycles becomes 21.
            Assert.Equal(55, values.TpsValuePercent);
            Assert.Equal(new[] { 10.0, 21, 0, 100 }, new[] { values.Chan0_OUTDutyCycle, values.Chan1_OUTDutyCycle, values.Chan2_OUTDutyCycle, values.Chan3_OUTDutyCycle });
            Assert.Equal(new[] { 2.0, -8, 0, 0 }, new[] { values.Chan0_FuelChange, values.Chan1_FuelChange, values.Chan2_FuelChange, values.Chan3_FuelChange });
        }

        [Fact]
        public void ReadTableReadsBothEncodingsOverSeveralReads()
        {
            PwrCmdrVvalues values = Started();
            //Bytes up to 160 are the value + 100, above that (value - 60) / 2 + 160.
            Unit.Memory[0] = 0;
            Unit.Memory[1] = 160;
            Unit.Memory[2] = 161;
            Unit.Memory[299] = 255;

            // ReadTable returns with the table already read, so the polling can be stopped right
            // after.
            Library.ReadTable(1);
            Library.StopCommunication();

            Assert.Equal(300, values.Table1Count);
            Assert.Equal(new[] { -100, 60, 62 }, values.Table1.Take(3));
            Assert.Equal(250, values.Table1[299]);
            // Index 263 holds 60 + 263 % 100 = 123, which decodes to 23.
            Assert.Equal(23, values.IntTable1[263]);
        }

        [Fact]
        public void ReadTableGivesUpWhenTheUnitIsGone()
        {
            Started();
            HidUnit.Unplug(Unit);

            // ReadTable must give up within five seconds once the unit is gone rather than keep
            // waiting for answers.
            Assert.True(Task.Run(() => Library.ReadTable(1)).Wait(5000));
        }

        [Fact]
        public void ReadTableTwiceReadsTheTableAnew()
        {
            PwrCmdrVvalues values = Started();
            Library.ReadTable(2);
            // Changed between the two reads: 150 at table 2's first byte decodes to 50.
            Unit.Memory[300] = 150;

            Library.ReadTable(2);
            Library.StopCommunication();

            //A live-data answer sets the counts back to 0, so they are read before the polling goes on.
            Assert.Equal(300, values.Table2Count);
            Assert.Equal(50, values.IntTable2[0]);
        }

        [Fact]
        public void SendTableStoresTheTableAcrossSeveralWrites()
        {
            PwrCmdrVvalues values = Started();
            Library.ReadTable(3);
            values.IntTable3[0] = -90;
            values.IntTable3[299] = 200;

            Library.SendTable(3);
            // -90 encodes to 10 and 200 to (200 - 60) / 2 + 160 = 230, at table 3's first and last
            // bytes.
            Assert.Equal(new byte[] { 10, 230 }, new[] { Unit.Memory[600], Unit.Memory[899] });

            Library.ReadTable(3);
            Assert.Equal(new[] { -90, 200 }, new[] { values.Table3[0], values.Table3[299] });
        }

        [Fact]
        public void SendTableWritesATableOf170Values()
        {
            // 17 rows make a table of 170 values, less than a full 300.
            Unit.MapRows = 17;
            PwrCmdrVvalues values = Started();
            Library.ReadTable(1);
            values.IntTable1[169] = -5;

            Library.SendTable(1);

            // -5 + 100 = 95 lands in byte 169, the last byte of table 1.
            Assert.Equal(95, Unit.Memory[169]);
            Library.ReadTable(1);
            Assert.Equal(-5, values.Table1[169]);
        }

        [Fact]
        public void ReadNotesReadsTheUnitsNotes()
        {
            Encoding.ASCII.GetBytes("Notes of the unit").CopyTo(Unit.Memory, PwrCmdrVUnit.NotesAddress);
            Started();

            string notes = Library.ReadNotes();

            Assert.Equal("Notes of the unit", notes.TrimEnd('\0'));

            //Also when the answer is analysed late, with the polling stopped and the thread pool busy.
            Library.StopCommunication();
            Thread.Sleep(200);
            Encoding.ASCII.GetBytes("Changed once more").CopyTo(Unit.Memory, PwrCmdrVUnit.NotesAddress);
            // With every pool thread blocked, handling the answer is delayed, yet ReadNotes must
            // still return the new text.
            Wait.KeepThreadPoolBusy(500);
            Assert.Equal("Changed once more", Library.ReadNotes().TrimEnd('\0'));
        }

        [Fact]
        public void SendNotesStoresNotesLongerThanOneReport()
        {
            // 250 printable characters cycling through 90 codes from '!', more than one report
            // holds.
            string notes = string.Concat(Enumerable.Range(0, 250).Select(i => (char)('!' + i % 90)));
            PwrCmdrVvalues values = Started();
            values.Notes = notes;

            Library.SendNotes();
            Assert.Equal(notes, Encoding.ASCII.GetString(Unit.Memory, PwrCmdrVUnit.NotesAddress, 250));

            Assert.Equal(notes, Library.ReadNotes().TrimEnd('\0'));
        }

        [Fact]
        public void StopCommunicationStopsThePolling()
        {
            PwrCmdrVvalues values = Started();
            //A second start leaves only one polling timer to stop.
            Assert.True(Library.StartCommunication());
            Assert.True(Wait.Until(() => values.RPM == 3500));

            Library.StopCommunication();
            Thread.Sleep(200);
            // The sleep above lets any poll already under way finish first; RPM still at 3500
            // after 500 ms more shows no timer is left running.
            Unit.RPM = 6000;
            Thread.Sleep(500);

            Assert.Equal(3500, values.RPM);
        }

        [Fact]
        public void DLLversionIsTheLibrarysVersion()
        {
            Assert.Equal(typeof(PwrCmdrV).Assembly.GetName().Version.ToString(), new PwrCmdrV().DLLversion);
        }
    }
}
