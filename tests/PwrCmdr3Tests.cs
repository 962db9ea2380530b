/*
 * Exercises the PwrCmdr3 library against a CuttingUnit plugged into the HidUnit bus. The
 * constructor fills the unit's channel setups, four tables of 711 values, its notes and
 * per-channel live values, then plugs it in; Dispose stops any polling and unplugs it. Started
 * makes the library and runs StartCommunication, which fills PC3Values with map details, tables
 * and notes. Live values come later from the polling, so tests wait for them with Wait.Until. A
 * test that changes the unit afterwards must call a read or wait for the polling before it can see
 * the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using HID_Test_Application;
using PowerCommander3_dll;
using StandInUnits;
using Xunit;

namespace Tests
{
    //PwrCmdr3's jobs, with the stand-in unit plugged in as a calling program would have it.
    public class PwrCmdr3Tests : IDisposable
    {
        /// <summary>
        /// TpsRaw 300 lies a quarter of the way from TpsClosed 100 to TpsOpen 900.
        /// </summary>
        readonly CuttingUnit Unit = new CuttingUnit { SerialLetters = "PCIIIT", SerialNumber = 1234, MapVersion = 9, MapMaxRPM = 11000, TpsClosed = 100, TpsOpen = 900, TpsRaw = 300 };
        PwrCmdr3 Library;
        /// <summary>
        /// Set only by Started, so Dispose stops the polling only after a StartCommunication that
        /// succeeded.
        /// </summary>
        bool Communicating;

        public PwrCmdr3Tests()
        {
            // Index 2 is left zeroed, type 0, which the library reports as None; index 1's type 2
            // is reported as Ignition, and its trim of 9 comes back as 0 because only fuel
            // channels get a trim.
            SetChannel(0, 1, 1, 4);
            SetChannel(1, 2, 2, 9);
            SetChannel(3, 1, 4, -6);
            for (int t = 0; t < 4; t++)
                for (int i = 0; i < 711; i++) Unit.Tables[t][i] = (sbyte)((i * 7 + t) % 120 - 60);
            SetNotes("Stand-in notes");
            int[] fuelChanges = { 8, -12, 0, 3 };
            for (int c = 0; c < 4; c++)
            {
                // RPM is 2000 plus the channel index, so values read into the wrong channel show
                // up in the asserts.
                Unit.RPM[c] = 2000 + c;
                Unit.FuelChange[c] = fuelChanges[c];
                Unit.INtime[c] = 1500;
                Unit.OUTtime[c] = 1800;
                Unit.Period[c] = 6000;
            }
            // Plugged in only after every field is set.
            HidUnit.PlugIn(Unit);
        }

        //A library left polling would find the next test's unit and take its answers.
        public void Dispose()
        {
            if (Communicating) Library.StopCommunication();
            HidUnit.Unplug(Unit);
        }

        void SetChannel(int channel, byte type, byte table, int trim)
        {
            Unit.ChannelSetup[channel][0] = type;
            Unit.ChannelSetup[channel][1] = table;
            // The trim is kept offset by 128 in half steps: 4 gives 136, -6 gives 116, and 9 gives
            // 146.
            Unit.ChannelSetup[channel][2] = (byte)(trim * 2 + 128);
        }

        void SetNotes(string notes)
        {
            Array.Clear(Unit.Notes, 0, Unit.Notes.Length);
            // Clearing first leaves the rest of the buffer zero, so shorter notes read back with
            // trailing NULs, which tests trim off.
            Encoding.ASCII.GetBytes(notes).CopyTo(Unit.Notes, 0);
        }

        //The stand-in unit, which can be made to cut its answer to one table's read short after the first report.
        class CuttingUnit : PwrCmdr3Unit
        {
            /// <summary>
            /// -1 matches no byte in report[4], so by default every request is answered in full.
            /// </summary>
            public int CutTable = -1;

            protected override void Receive(byte[] report, bool viaControlTransfer)
            {
                // Control transfers, and reports without 0x10 in byte 3 and CutTable in byte 4,
                // pass to the base unit unchanged.
                if (viaControlTransfer || report[3] != 0x10 || report[4] != CutTable)
                    base.Receive(report, viaControlTransfer);
                else
                {
                    byte[] first = new byte[InputReportByteLength];
                    first[2] = 30;
                    first[3] = 0x10;
                    first[4] = report[4];
                    // Only this one report goes out, with 30 in byte 2, 0x10 and the table number
                    // and zeros after, so the library never gets the rest of the table.
                    Answer(first);
                }
            }
        }

        //The handles of the stand-in bus that lead to this test's unit.
        int OpenHandles()
        {
            // Handles is a private static map from open handle to unit; counting the entries for
            // this Unit measures how many handles are open on it.
            Dictionary<int, HidUnit> handles = (Dictionary<int, HidUnit>)typeof(HidUnit).GetField("Handles", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return handles.Values.Count(unit => unit == Unit);
        }

        PwrCmdr3values Started()
        {
            Library = new PwrCmdr3();
            // Stored before the assert so that Dispose knows whether there is polling to stop.
            Communicating = Library.StartCommunication();
            Assert.True(Communicating);
            // The polling later fills this same object, so tests keep the reference and wait on
            // it.
            return Library.PC3Values;
        }

        [Fact]
        public void WithoutAUnitThereIsNothingToTalkTo()
        {
            HidUnit.Unplug(Unit);
            Library = new PwrCmdr3();

            Assert.False(Library.DevicePresent);
            Assert.False(Library.StartCommunication());
        }

        [Fact]
        public void DevicePresentFollowsTheUnit()
        {
            Library = new PwrCmdr3();
            // Counted after construction, so any handle the constructor keeps open is included.
            int open = OpenHandles();
            Assert.True(Library.DevicePresent);
            //A check closes the handles of the one before.
            Assert.Equal(open, OpenHandles());

            HidUnit.Unplug(Unit);
            Assert.False(Library.DevicePresent);
            HidUnit.PlugIn(Unit);
            Assert.True(Library.DevicePresent);
        }

        [Fact]
        public void StartCommunicationReadsMapDetailsTpsLevelsTablesAndNotes()
        {
            PwrCmdr3values values = Started();

            Assert.Equal("PCIIIT 1234", values.serialNumber);
            Assert.Equal(9, values.MapVersion);
            Assert.Equal(11000, values.MapMaxRPM);
            Assert.Equal(100, values.TpsClosed);
            Assert.Equal(900, values.TpsOpen);
            // The tables come back as signed bytes and are compared element by element with the
            // unit's.
            Assert.Equal(new[] { Unit.Tables[0], Unit.Tables[1], Unit.Tables[2], Unit.Tables[3] },
                new[] { values.Table1.ToArray(), values.Table2.ToArray(), values.Table3.ToArray(), values.Table4.ToArray() });
            Assert.Equal(new[] { 711, 711, 711, 711 }, new[] { values.Table1Count, values.Table2Count, values.Table3Count, values.Table4Count });
            Assert.Equal(Unit.Tables[3].Select(v => (short)v), values.IntTable4);
            // The notes are the unit's whole fixed-length buffer, so the NUL padding is trimmed.
            Assert.Equal("Stand-in notes", values.Notes.TrimEnd('\0'));
        }

        [Fact]
        public void ChannelSetupGivesTheTypeAndTheTrimOfFuelChannelsOnly()
        {
            PwrCmdr3values values = Started();

            Assert.Equal(new[] { "Fuel 1", "Ignition", "None", "Fuel 4" }, new[] { values.Chan1Type, values.Chan2Type, values.Chan3Type, values.Chan4Type });
            Assert.Equal(new[] { 1, 2, 0, 4 }, new[] { values.Chan1Table, values.Chan2Table, values.Chan3Table, values.Chan4Table });
            // A trim decodes as (byte - 128) / 2: 136 gives 4 and 116 gives -6, while the ignition
            // channel's 146 still reads 0.
            Assert.Equal(new[] { 4, 0, 0, -6 }, new[] { values.Cil1Trim, values.Cil2Trim, values.Cil3Trim, values.Cil4Trim });
        }

        [Fact]
        public void ThePollingTimerReadsTheLiveValues()
        {
            PwrCmdr3values values = Started();

            // These arrive from polling answers after StartCommunication returns; several channels
            // are checked so that one early answer cannot pass the wait.
            Assert.True(Wait.Until(() => values.TpsValue == 300 && values.Chan1_RPM == 2000 && values.Chan2_RPM == 2001 && values.Chan4_RPM == 2003
                && values.Chan1_FuelChange == 8 && values.Chan2_FuelChange == -12 && values.Chan4_FuelChange == 3));
            // Stopped first so the values below are not rewritten while they are read.
            Library.StopCommunication();
            // (300 - 100) * 100 / (900 - 100) = 25.
            Assert.Equal(25, values.TpsValuePercent);
            // Times are the unit's counts multiplied by 3.261E-3, compared to 9 decimal places.
            Assert.Equal(1500 * 3.261E-3, values.Chan1_INtime, 9);
            Assert.Equal(1800 * 3.261E-3, values.Chan1_OUTtime, 9);
            Assert.Equal(6000 * 3.261E-3, values.Chan1_Period, 9);
            // 1500 / 6000 gives 25 percent and 1800 / 6000 gives 30.
            Assert.Equal(25, values.Chan1_INDutyCycle);
            Assert.Equal(30, values.Chan1_OUTDutyCycle);
        }

        [Fact]
        public void TpsPercentWaitsForAnOpenLevelAboveTheClosedOne()
        {
            // With open equal to closed, open minus closed is zero, and the library reports 0
            // percent rather than dividing by it.
            Unit.TpsOpen = Unit.TpsClosed;
            PwrCmdr3values values = Started();

            Assert.True(Wait.Until(() => values.TpsValue == 300));
            Assert.Equal(0, values.TpsValuePercent);
        }

        [Fact]
        public void ReadTableReadsTheTableAgain()
        {
            PwrCmdr3values values = Started();
            // Changed after the start, so only a new read can bring it in; Table3 is index 2 on
            // the unit.
            Unit.Tables[2][10] = -77;

            Library.ReadTable(3);

            // The answer is handled on a pool thread, so the test waits for it.
            Assert.True(Wait.Until(() => values.Table3[10] == -77));
            Assert.Equal(-77, values.IntTable3[10]);
            Assert.Equal(711, values.Table3Count);

            //An answer cut short leaves the table as it was read last.
            Unit.CutTable = 1;
            Library.ReadTable(2);
            Thread.Sleep(300);
            // Table2 still equals the unit's unchanged table at index 1, so the short answer's
            // zeros were never written into it.
            Assert.Equal(Unit.Tables[1], values.Table2.ToArray());
        }

        [Fact]
        public void WithoutStartCommunicationReadsAndStopWorkAndNoPollingStarts()
        {
            Library = new PwrCmdr3();
            // StopCommunication with nothing started must not throw.
            Library.StopCommunication();

            Library.ReadTable(1);

            Assert.True(Wait.Until(() => Library.PC3Values.Table1Count == 711));
            // Half a second with no live value shows that ReadTable started no polling of its own.
            Thread.Sleep(500);
            Assert.Equal(0, Library.PC3Values.Chan1_RPM);
        }

        [Fact]
        public void SendTableStoresIntTableValuesBelowZeroToo()
        {
            PwrCmdr3values values = Started();
            values.IntTable2[0] = -45;
            values.IntTable2[710] = 99;
            sbyte[] expected = values.Table2.ToArray();
            expected[0] = -45;
            // The edits are made in IntTable2 only, at both ends and one below zero, so SendTable
            // must send the IntTable values.
            expected[710] = 99;

            Library.SendTable(2);
            // Checked at once, so the unit holds the table when SendTable returns.
            Assert.Equal(expected, Unit.Tables[1]);

            values.IntTable2[0] = 0;
            Library.ReadTable(2);
            // IntTable2[0] was zeroed, so this new read must refill IntTable2 from the unit.
            Assert.True(Wait.Until(() => values.IntTable2[0] == -45));
            Assert.Equal(expected, values.Table2.ToArray());
        }

        [Fact]
        public void ReadNotesReturnsTheNotesJustRead()
        {
            Started();
            SetNotes("Changed on the unit");

            // The notes changed after the start, so ReadNotes must read the unit and wait for the
            // answer before it returns.
            string notes = Library.ReadNotes();

            Assert.Equal("Changed on the unit", notes.TrimEnd('\0'));

            //Also when the answer is analysed late, with the polling stopped and the thread pool busy.
            Library.StopCommunication();
            Thread.Sleep(200);
            SetNotes("Changed once more");
            // With every pool thread blocked for 500 ms, handling the answer is delayed, yet
            // ReadNotes must still return the new text.
            Wait.KeepThreadPoolBusy(500);
            Assert.Equal("Changed once more", Library.ReadNotes().TrimEnd('\0'));
        }

        [Fact]
        public void SendNotesStoresTheNotes()
        {
            PwrCmdr3values values = Started();
            values.Notes = "Written by the test";

            Library.SendNotes();
            Assert.Equal("Written by the test", Encoding.ASCII.GetString(Unit.Notes).TrimEnd('\0'));

            values.Notes = null;
            // With Notes null, the text can only have come back from the unit.
            Assert.Equal("Written by the test", Library.ReadNotes().TrimEnd('\0'));

            //The unit keeps 771 characters of one byte each.
            values.Notes = "\u20ACuro" + new string('n', 800);
            Library.SendNotes();
            // The euro sign is not ASCII and becomes '?'; 4 + 767 = 771 bytes fill the buffer, and
            // the rest of the 804 characters is dropped.
            Assert.Equal("?uro" + new string('n', 767), Encoding.ASCII.GetString(Unit.Notes));
        }

        [Fact]
        public void SendChannelSetupStoresTheNewTrimsAndReadsThemBack()
        {
            PwrCmdr3values values = Started();
            values.Cil1NewTrim = -3;
            // Only fuel channels 1 and 4 get new trims.
            values.Cil4NewTrim = 7;

            Library.SendChannelSetup();

            // -3 is stored as 128 + 2 * (-3) = 122.
            Assert.Equal(128 - 6, Unit.ChannelSetup[0][2]);
            // The new trims show without any read call, so SendChannelSetup reads the setup back;
            // Chan1Type staying Fuel 1 shows the type byte was kept.
            Assert.True(Wait.Until(() => values.Cil1Trim == -3 && values.Cil4Trim == 7));
            Assert.Equal("Fuel 1", values.Chan1Type);
        }

        [Fact]
        public void StopCommunicationStopsThePolling()
        {
            PwrCmdr3values values = Started();
            //A second start leaves only one polling timer to stop.
            Assert.True(Library.StartCommunication());
            Assert.True(Wait.Until(() => values.Chan1_RPM == 2000));

            Library.StopCommunication();
            // This sleep lets any poll already under way finish before RPM changes; RPM still at
            // 2000 after 500 ms more shows no timer is left running.
            Thread.Sleep(200);
            Unit.RPM[0] = 5000;
            Thread.Sleep(500);

            Assert.Equal(2000, values.Chan1_RPM);
        }

        [Fact]
        public void DLLversionIsTheLibrarysVersion()
        {
            Assert.Equal(typeof(PwrCmdr3).Assembly.GetName().Version.ToString(), new PwrCmdr3().DLLversion);
        }
    }
}
