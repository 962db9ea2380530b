/*
 * Example: a calling program's use of PwrCmdrV, with the stand-in unit of stubs/ plugged in where
 * a PowerCommander V would be on the USB bus. Each public member is called once and what comes
 * back is printed.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using HID_Test_Application;
using IXVELIA.PowerCommanderV_dll;
using StandInUnits;

namespace PwrCmdrVExample
{
    static class Program
    {
        static void Main()
        {
            PwrCmdrVUnit unit = new PwrCmdrVUnit { MapInfoAddress = 0x611C, MapRows = 30, Serial = "PCV-EXAMPLE1", MapVersion = 0x0203, RPM = 4500, TpsPercent = 42 };
            unit.SetRPMBreakPoints(500, 750);
            double[] duty = { 12.34, 50.5, 0, 99.6 }, fuel = { 5.2, -3.5, 0, -12.6 };
            duty.CopyTo(unit.DutyCycle, 0);
            fuel.CopyTo(unit.FuelChange, 0);
            //The four tables, 300 values each, from address 0: bytes up to 160 are values -100 to 60, above that 62 to 250.
            for (int i = 0; i < 4 * 300; i++) unit.Memory[i] = (byte)(80 + i % 100);
            Encoding.ASCII.GetBytes("Notes stored in the stand-in unit").CopyTo(unit.Memory, PwrCmdrVUnit.NotesAddress);
            HidUnit.PlugIn(unit);

            PwrCmdrV pcv = new PwrCmdrV();
            Console.WriteLine("DLL version: " + pcv.DLLversion);
            Console.WriteLine("Device present: " + pcv.DevicePresent);
            if (!pcv.StartCommunication()) return;
            Thread.Sleep(500);      //The polling timer reads the live values meanwhile.
            PwrCmdrVvalues v = pcv.PCV_Values;
            Console.WriteLine("Serial: {0}, map version {1}, map rows {2}, RPM resolution {3}", v.serialNumber, v.MapVersion, v.MapRows, v.MAPRPMResolution);
            Console.WriteLine("Live: {0} RPM, TPS {1} %, duty cycles {2} {3} {4} {5} %, fuel changes {6} {7} {8} {9}",
                v.RPM, v.TpsValuePercent, v.Chan0_OUTDutyCycle, v.Chan1_OUTDutyCycle, v.Chan2_OUTDutyCycle, v.Chan3_OUTDutyCycle,
                v.Chan0_FuelChange, v.Chan1_FuelChange, v.Chan2_FuelChange, v.Chan3_FuelChange);

            pcv.ReadTable(1);
            Console.WriteLine("Table 1: {0} values [{1} ...]", v.Table1Count, string.Join(" ", v.Table1.Take(25)));
            v.IntTable1[0] = -50;
            v.IntTable1[299] = 120;
            pcv.SendTable(1);
            pcv.ReadTable(1);
            Console.WriteLine("Table 1 after SendTable and ReadTable: {0} values, first {1}, last {2}", v.Table1Count, v.Table1[0], v.Table1[299]);

            Console.WriteLine("Notes: " + pcv.ReadNotes().TrimEnd('\0'));
            v.Notes = "Notes written by the example, longer than one report can carry, so that they run over several output reports to the unit.";
            pcv.SendNotes();
            Console.WriteLine("Notes after SendNotes and ReadNotes: " + pcv.ReadNotes().TrimEnd('\0'));

            pcv.StopCommunication();
            HidUnit.Unplug(unit);
        }
    }
}
