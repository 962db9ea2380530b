/*
 * Stand-in for a PowerCommander 3 unit on the USB bus (VID 0x10B6, PID 0x0001), a device that
 * can't be had here. It answers each command PwrCmdr3 sends from the state below, which the caller
 * sets and the writes change, in the byte positions that PwrCmdr3's own parser reads.
 * Output report: [2] byte count, [3..] the bytes. Input report: [2] payload bytes in this report
 * (up to 30), [3..] payload; an answer runs over as many reports as it needs.
 */
using System;
using HID_Test_Application;

namespace StandInUnits
{
    public class PwrCmdr3Unit : HidUnit
    {
        public string SerialLetters = "      ";
        public int SerialNumber;
        public int MapVersion;
        public int MapMaxRPM;
        public int TpsClosed;
        public int TpsOpen;
        public int TpsRaw;

        //The 16 setup bytes of each channel: [0] type (0 none, 1 fuel, 2 ignition), [1] table, [2] trim x 2 + 128.
        public readonly byte[][] ChannelSetup = { new byte[16], new byte[16], new byte[16], new byte[16] };
        //The 711 values of each of the four tables.
        public readonly sbyte[][] Tables = { new sbyte[711], new sbyte[711], new sbyte[711], new sbyte[711] };
        //The notes as stored; a read gives back the first 769 bytes.
        public readonly byte[] Notes = new byte[771];

        //Live values of each channel; the times are in ticks of 3.261 us.
        public readonly int[] FuelChange = new int[4];
        public readonly int[] RPM = new int[4];
        public readonly int[] INtime = new int[4];
        public readonly int[] OUTtime = new int[4];
        public readonly int[] Period = new int[4];

        //A write under way: the bytes it still counts off, and where they go once all are in.
        private byte[] WriteData;
        private int WriteCount;
        private Action<byte[]> StoreWrite;

        public PwrCmdr3Unit() : base(0x10B6, 0x0001, 33, 8)
        {
        }

        protected override void Receive(byte[] report, bool viaControlTransfer)
        {
            //The wake-up call comes as a control transfer and gets no answer.
            if (viaControlTransfer) return;

            if (WriteData != null)
            {
                for (int i = 0; i < report[2] && WriteCount < WriteData.Length; i++)
                    WriteData[WriteCount++] = report[3 + i];
                if (WriteCount == WriteData.Length)
                {
                    StoreWrite(WriteData);
                    WriteData = null;
                }
                return;
            }

            byte command = report[3];
            //Byte 1 names a table or a channel: the unit has four of each, and answers nothing about others.
            int n = report[4];
            if (n > 3) return;
            byte[] payload;
            switch (command)
            {
                case 0x3A:
                    payload = new byte[131];
                    for (int i = 0; i < 6; i++) payload[2 + i] = (byte)SerialLetters[i];
                    Put16(payload, 8, SerialNumber);
                    payload[16] = (byte)MapVersion;
                    Put16(payload, 70, MapMaxRPM);
                    break;
                case 0x32:
                    payload = new byte[31];
                    Put16(payload, 2, TpsClosed);
                    Put16(payload, 18, TpsOpen);
                    break;
                case 0x36:
                    payload = new byte[19];
                    Array.Copy(ChannelSetup[n], 0, payload, 2, 16);
                    break;
                case 0x10:
                    payload = new byte[714];
                    for (int i = 0; i < 711; i++) payload[2 + i] = (byte)(Tables[n][i] + 100);
                    break;
                case 0x14:
                    payload = new byte[771];
                    Array.Copy(Notes, 0, payload, 2, 769);
                    break;
                case 0x20:
                case 0x24:
                    payload = new byte[15];
                    Put16(payload, 2, TpsRaw);
                    break;
                case 0x22:
                    payload = new byte[13];
                    payload[3] = (byte)(FuelChange[n] + 100);
                    Put16(payload, 4, RPM[n]);
                    Put16(payload, 6, INtime[n]);
                    Put16(payload, 8, OUTtime[n]);
                    Put16(payload, 10, Period[n]);
                    break;
                case 0x11:
                    ExpectWrite(711, data => { for (int i = 0; i < 711; i++) Tables[n][i] = (sbyte)(data[i] - 100); });
                    return;
                case 0x15:
                    ExpectWrite(771, data => data.CopyTo(Notes, 0));
                    return;
                case 0x37:
                    ExpectWrite(16, data => data.CopyTo(ChannelSetup[n], 0));
                    return;
                default:
                    return;
            }
            payload[0] = command;
            payload[1] = (byte)n;
            //The channel setup and the tables end in a checksum: all the bytes before it XORed.
            if (command == 0x36 || command == 0x10)
                for (int i = 0; i < payload.Length - 1; i++) payload[payload.Length - 1] ^= payload[i];

            for (int offset = 0; offset < payload.Length; offset += 30)
            {
                byte[] input = new byte[InputReportByteLength];
                input[2] = (byte)Math.Min(30, payload.Length - offset);
                Array.Copy(payload, offset, input, 3, input[2]);
                Answer(input);
            }
        }

        private void ExpectWrite(int length, Action<byte[]> store)
        {
            WriteData = new byte[length];
            WriteCount = 0;
            StoreWrite = store;
        }

        private static void Put16(byte[] data, int position, int value)
        {
            data[position] = (byte)value;
            data[position + 1] = (byte)(value >> 8);
        }
    }
}
