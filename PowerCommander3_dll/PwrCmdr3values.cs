using System.Collections.Generic;

namespace PowerCommander3_dll
{
    public class PwrCmdr3values
    {


        public int Table1Count { get; set; }
        public int Table2Count { get; set; }
        public int Table3Count { get; set; }
        public int Table4Count { get; set; }

        public short[] IntTable1 = new short[711];
        public short[] IntTable2 = new short[711];
        public short[] IntTable3 = new short[711];
        public short[] IntTable4 = new short[711];
        public string serialNumber { get; set; }
        public List<sbyte> Table1 { get; set; }
        public List<sbyte> Table2 { get; set; }
        public List<sbyte> Table3 { get; set; }
        public List<sbyte> Table4 { get; set; }

        public int TpsValue { get; set; }
        public int TpsOpen { get; set; }
        public int TpsClosed { get; set; }
        public int TpsValuePercent { get; set; }
        public int MapVersion { get; set; }
        public int MapMaxRPM { get; set; }
        public string Notes { get; set; }
        public string Chan1Type { get; set; }
        public int Chan1Table { get; set; }
        public int Cil1Trim { get; set; }
        public int Cil1NewTrim { get; set; }
        public int Chan1_RPM { get; set; }
        public int Chan1_FuelChange { get; set; }
        public double Chan1_INtime { get; set; }
        public double Chan1_OUTtime { get; set; }
        public double Chan1_Period { get; set; }
        public double Chan1_INDutyCycle { get; set; }
        public double Chan1_OUTDutyCycle { get; set; }
        public string Chan2Type { get; set; }
        public int Chan2Table { get; set; }
        public int Cil2Trim { get; set; }
        public int Cil2NewTrim { get; set; }
        public int Chan2_RPM { get; set; }
        public int Chan2_FuelChange { get; set; }
        public double Chan2_INtime { get; set; }
        public double Chan2_OUTtime { get; set; }
        public double Chan2_Period { get; set; }
        public double Chan2_INDutyCycle { get; set; }
        public double Chan2_OUTDutyCycle { get; set; }
        public string Chan3Type { get; set; }
        public int Chan3Table { get; set; }
        public int Cil3Trim { get; set; }
        public int Cil3NewTrim { get; set; }
        public int Chan3_RPM { get; set; }
        public int Chan3_FuelChange { get; set; }
        public double Chan3_INtime { get; set; }
        public double Chan3_OUTtime { get; set; }
        public double Chan3_Period { get; set; }
        public double Chan3_INDutyCycle { get; set; }
        public double Chan3_OUTDutyCycle { get; set; }
        public string Chan4Type { get; set; }
        public int Chan4Table { get; set; }
        public int Cil4Trim { get; set; }
        public int Cil4NewTrim { get; set; }
        public int Chan4_RPM { get; set; }
        public int Chan4_FuelChange { get; set; }
        public double Chan4_INtime { get; set; }
        public double Chan4_OUTtime { get; set; }
        public double Chan4_Period { get; set; }
        public double Chan4_INDutyCycle { get; set; }
        public double Chan4_OUTDutyCycle { get; set; }


        public PwrCmdr3values()
        {
            Table1 = new List<sbyte>();
            Table2 = new List<sbyte>();
            Table3 = new List<sbyte>();
            Table4 = new List<sbyte>();
        }

    }
}
