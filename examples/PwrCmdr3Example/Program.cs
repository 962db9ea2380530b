/*
 * Example: a calling program's use of PwrCmdr3, with the stand-in unit of stubs/ plugged in where
 * a PowerCommander 3 would be on the USB bus. Each public member is called once and what comes
 * back is printed.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using HID_Test_Application;
using PowerCommander3_dll;
using StandInUnits;

namespace PwrCmdr3Example
{
    static class Program
    {
        static void Main()
        {
            PwrCmdr3Unit unit = new PwrCmdr3Unit { SerialLetters = "PCIIIE", SerialNumber = 4711, MapVersion = 7, MapMaxRPM = 12500, TpsClosed = 120, TpsOpen = 920, TpsRaw = 520 };
            unit.ChannelSetup[0][0] = 1; unit.ChannelSetup[0][1] = 1; unit.ChannelSetup[0][2] = 128 + 2 * 5;
            unit.ChannelSetup[1][0] = 1; unit.ChannelSetup[1][1] = 2; unit.ChannelSetup[1][2] = 128 - 2 * 3;
            unit.ChannelSetup[2][0] = 2; unit.ChannelSetup[2][1] = 3;
            for (int t = 0; t < 4; t++)
                for (int i = 0; i < 711; i++) unit.Tables[t][i] = (sbyte)((i + 10 * t) % 50 - 25);
            Encoding.ASCII.GetBytes("Example map of the stand-in unit").CopyTo(unit.Notes, 0);
            for (int c = 0; c < 4; c++)
            {
                unit.RPM[c] = 3000 + 100 * c; unit.FuelChange[c] = 6 - 4 * c;
                unit.INtime[c] = 1000; unit.OUTtime[c] = 1100 + 100 * c; unit.Period[c] = 4000;
            }
            HidUnit.PlugIn(unit);

            PwrCmdr3 pc3 = new PwrCmdr3();
            Console.WriteLine("DLL version: " + pc3.DLLversion);
            Console.WriteLine("Device present: " + pc3.DevicePresent);
            if (!pc3.StartCommunication()) return;
            Thread.Sleep(1000);     //The polling timer reads the live values meanwhile.
            PwrCmdr3values v = pc3.PC3Values;
            Console.WriteLine("Serial: {0}, map version {1}, max RPM {2}", v.serialNumber, v.MapVersion, v.MapMaxRPM);
            Console.WriteLine("TPS closed {0}, open {1}, now {2} ({3} %)", v.TpsClosed, v.TpsOpen, v.TpsValue, v.TpsValuePercent);
            Console.WriteLine("Channels: {0} table {1} trim {2} | {3} table {4} trim {5} | {6} table {7} | {8} table {9}",
                v.Chan1Type, v.Chan1Table, v.Cil1Trim, v.Chan2Type, v.Chan2Table, v.Cil2Trim, v.Chan3Type, v.Chan3Table, v.Chan4Type, v.Chan4Table);
            Console.WriteLine("Live channel 1: {0} RPM, IN {1:F3} ms, OUT {2:F3} ms, period {3:F3} ms, IN {4} %, OUT {5} %, fuel {6}",
                v.Chan1_RPM, v.Chan1_INtime, v.Chan1_OUTtime, v.Chan1_Period, v.Chan1_INDutyCycle, v.Chan1_OUTDutyCycle, v.Chan1_FuelChange);
            Console.WriteLine("Live channels 2-4: {0} RPM OUT {1} % fuel {2} | {3} RPM OUT {4} % fuel {5} | {6} RPM OUT {7} % fuel {8}",
                v.Chan2_RPM, v.Chan2_OUTDutyCycle, v.Chan2_FuelChange, v.Chan3_RPM, v.Chan3_OUTDutyCycle, v.Chan3_FuelChange, v.Chan4_RPM, v.Chan4_OUTDutyCycle, v.Chan4_FuelChange);
            Console.WriteLine("Tables: 1 [{0} ...] 2 [{1} ...] 3 [{2} ...] 4 [{3} ...], {4} values each",
                Head(v.Table1), Head(v.Table2), Head(v.Table3), Head(v.Table4), v.Table1Count);
            Console.WriteLine("Notes: " + v.Notes.TrimEnd('\0'));

            v.IntTable1[0] = -42;
            v.IntTable1[1] = 37;
            pc3.SendTable(1);
            pc3.ReadTable(1);
            Thread.Sleep(500);      //The table is parsed when the answer comes in.
            Console.WriteLine("Table 1 after SendTable and ReadTable: [{0} ...], unit holds [{1} ...]", Head(v.Table1), Head(unit.Tables[0]));

            v.Notes = "Notes written by the example";
            pc3.SendNotes();
            Console.WriteLine("Notes after SendNotes and ReadNotes: " + pc3.ReadNotes().TrimEnd('\0'));

            v.Cil1NewTrim = -7;
            v.Cil2NewTrim = v.Cil2Trim;
            pc3.SendChannelSetup();
            Thread.Sleep(500);
            Console.WriteLine("Channel 1 trim after SendChannelSetup: {0}", v.Cil1Trim);

            pc3.StopCommunication();
            HidUnit.Unplug(unit);
            Console.WriteLine("Device present after unplugging: " + pc3.DevicePresent);
        }

        static string Head<T>(System.Collections.Generic.IEnumerable<T> values)
        {
            return string.Join(" ", values.Take(5));
        }
    }
}
