/*
 * Holds values as public settable members: four short arrays and four integer lists of table data,
 * map settings, RPM, and duty cycle and fuel change for channels 0 to 3; nothing here computes or
 * checks them, so callers fill and read them directly.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics.Eventing;

namespace IXVELIA.PowerCommanderV_dll
{
    public class PwrCmdrVvalues
    {


        public string Diagnostics { get; set; }
        /// <summary>
        /// These counts are set independently; nothing here ties them to the lengths of the lists
        /// or arrays.
        /// </summary>
        public int Table1Count { get; set; }
        public int Table2Count { get; set; }
        public int Table3Count { get; set; }
        public int Table4Count { get; set; }

        /// <summary>
        /// Each array starts with 4000 zeroed elements, so indexes run 0 to 3999.
        /// </summary>
        public short[] IntTable1 = new short[4000];
        public short[] IntTable2 = new short[4000];
        public short[] IntTable3 = new short[4000];
        public short[] IntTable4 = new short[4000];
        public string serialNumber { get; set; }
        public List<int> Table1 { get; set; }
        public List<int> Table2 { get; set; }
        public List<int> Table3 { get; set; }
        public List<int> Table4 { get; set; }

        public int TpsValuePercent { get; set; }
        public int MapVersion { get; set; }
        public int MapMaxRPM { get; set; }
        public int MapRows { get; set; }
        public int MAPRPMResolution { get; set; }
        public string Notes { get; set; }
        public int RPM { get; set; }
        public double Chan0_OUTDutyCycle { get; set; }
        public double Chan0_FuelChange { get; set; }
        public double Chan1_OUTDutyCycle { get; set; }
        public double Chan1_FuelChange { get; set; }
        public double Chan2_OUTDutyCycle { get; set; }
        public double Chan2_FuelChange { get; set; }
        public double Chan3_OUTDutyCycle { get; set; }
        public double Chan3_FuelChange { get; set; }


        /// <summary>
        /// New instances start with empty, non-null lists, though the public setters can replace
        /// them.
        /// </summary>
        public PwrCmdrVvalues()
        {
            Table1 = new List<int>();
            Table2 = new List<int>();
            Table3 = new List<int>();
            Table4 = new List<int>();
        }

    }

   
}
