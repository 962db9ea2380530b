/*
 * Stand-in for a PowerCommander V unit on the USB bus (VID 0x10B6, PID 0x0502), a device that
 * can't be had here. It answers each request PwrCmdrV sends from one memory and the live values
 * below, which the caller sets and the writes change, in the byte positions that PwrCmdrV's own
 * parser reads. A request's [1..2] is its id, echoed at [1..2] of each answer report; [5] is the
 * operation: 03 read memory, 04 write memory, 05 live data, 06 read identity.
 */
using System;
using HID_Test_Application;

namespace StandInUnits
{
    public class PwrCmdrVUnit : HidUnit
    {
        public const int MapInfoPointerAddress = 0x6008 + 24;
        public const int SerialAddress = 0x6110;
        public const int MapVersionAddress = 0x00020000 + 20;
        public const int NotesAddress = 0x7800;

        //The tables lie from address 0 on, MapRows x 10 bytes each, one byte a value.
        public readonly byte[] Memory = new byte[0x20100];

        public int RPM;
        public double TpsPercent;
        public readonly double[] DutyCycle = new double[4];
        public readonly double[] FuelChange = new double[4];

        //A write under way: its id, where its next bytes go and how many are still to come.
        private byte WriteId1, WriteId2;
        private int WriteAddress;
        private int WriteLength;

        public PwrCmdrVUnit() : base(0x10B6, 0x0502, 65, 65)
        {
        }

        public int MapInfoAddress
        {
            get { return Memory[MapInfoPointerAddress] | Memory[MapInfoPointerAddress + 1] << 8; }
            set { Put(Memory, MapInfoPointerAddress, value, 2); }
        }

        //The map info, at MapInfoAddress: [0] map rows, [4..5] and [6..7] two RPM break points.
        public int MapRows
        {
            get { return Memory[MapInfoAddress]; }
            set { Memory[MapInfoAddress] = (byte)value; }
        }

        public void SetRPMBreakPoints(int first, int second)
        {
            Put(Memory, MapInfoAddress + 4, first, 2);
            Put(Memory, MapInfoAddress + 6, second, 2);
        }

        public string Serial
        {
            set { for (int i = 0; i < 12; i++) Memory[SerialAddress + i] = i < value.Length ? (byte)value[i] : (byte)0; }
        }

        public int MapVersion
        {
            set { Put(Memory, MapVersionAddress, value, 2); }
        }

        protected override void Receive(byte[] report, bool viaControlTransfer)
        {
            if (WriteLength > 0 && report[1] == WriteId1 && report[2] == WriteId2 && report[3] == 0 && report[4] == 0)
            {
                Store(report, 5, 60);
                return;
            }

            int operation = report[5];
            int size = report[7] | report[8] << 8;
            int address = BitConverter.ToInt32(report, 9);
            int length = report[13] | report[14] << 8;
            //What matches no request, such as a data report with no write pending, is ignored.
            switch (operation)
            {
                case 0x03:
                case 0x06:
                    if (size == 10) AnswerRead(report, address, length);
                    break;
                case 0x04:
                    if (size != length + 10) break;
                    WriteId1 = report[1];
                    WriteId2 = report[2];
                    WriteAddress = address;
                    WriteLength = length;
                    Store(report, 15, 50);
                    break;
                case 0x05:
                    byte[] answer = NewAnswer(report);
                    Put(answer, 10, RPM, 2);
                    Put(answer, 12, (int)Math.Round(TpsPercent * 10), 2);
                    for (int c = 0; c < 4; c++)
                    {
                        Put(answer, 17 + 2 * c, (int)Math.Round(DutyCycle[c] * 100), 2);
                        Put(answer, 25 + 4 * c, (int)Math.Round(FuelChange[c] * 100), 4);
                    }
                    Answer(answer);
                    break;
            }
        }

        private void Store(byte[] report, int offset, int count)
        {
            count = Math.Min(count, WriteLength);
            Array.Copy(report, offset, Memory, WriteAddress, count);
            WriteAddress += count;
            WriteLength -= count;
        }

        //The first answer report carries data at [10..64], each following one at [5..64].
        private void AnswerRead(byte[] request, int address, int length)
        {
            int offset = 10;
            while (length > 0)
            {
                byte[] answer = NewAnswer(request);
                int count = Math.Min(length, answer.Length - offset);
                Array.Copy(Memory, address, answer, offset, count);
                Answer(answer);
                address += count;
                length -= count;
                offset = 5;
            }
        }

        private byte[] NewAnswer(byte[] request)
        {
            byte[] answer = new byte[InputReportByteLength];
            answer[1] = request[1];
            answer[2] = request[2];
            return answer;
        }

        //Low byte first.
        private static void Put(byte[] data, int position, int value, int bytes)
        {
            for (int i = 0; i < bytes; i++) data[position + i] = (byte)(value >> (8 * i));
        }
    }
}
