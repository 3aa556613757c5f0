/*
 * Builds outgoing TCP frames in a 2048-byte buffer, using the offsets in TcpDataBaseBit.
 * SetCommand starts each frame with start byte 0x02, address 0, door 1 and the command. The
 * setters and AddData then fill the header and payload. GetAllData writes the payload length low
 * byte first, appends an XOR checksum of every preceding byte and a closing 0x03, and returns a
 * copy trimmed to the frame length.
 */
using System;

namespace WebServer.Controller.TcpHandle
{
    public class MSnedDataHandle
    {
        private byte[] BufferTX = new byte[2048];
        /// <summary>
        /// Count of payload bytes; the next payload byte goes at offset 7 + dataLen.
        /// </summary>
        private int dataLen = 0;

        public void SetCommand(byte data)
        {
            // Must be called first for each frame, because it clears the buffer and the payload
            // count.
            BufferTX = new byte[2048];
            this.dataLen = 0;
            BufferTX[TcpDataBaseBit.STX] = 0x02;
            BufferTX[TcpDataBaseBit.Address] = 0;
            BufferTX[TcpDataBaseBit.Door] = 1;
            BufferTX[TcpDataBaseBit.Command] = data;
        }

        public void SetAddress(byte data)
        {
            BufferTX[TcpDataBaseBit.Address] = data;
        }

        public void SetDoor(byte data)
        {
            BufferTX[TcpDataBaseBit.Door] = data;
        }

        public void AddData(byte data)
        {
            // The payload plus the two trailer bytes must fit in the 2041 bytes from offset 7, so
            // at most 2039 payload bytes.
            BufferTX[TcpDataBaseBit.Data + dataLen] = data;
            dataLen++;
        }

        public void AddData(byte[] data)
        {
            foreach (byte d in data)
            {
                BufferTX[TcpDataBaseBit.Data + dataLen] = d;
                dataLen++;
            }
        }

        public byte[] GetAllData()
        {
            lock (BufferTX)
            {
                // The length excludes the checksum and the closing byte. For example, a 300-byte
                // payload gives LengthL 0x2C and lengthH 0x01.
                BufferTX[TcpDataBaseBit.LengthL] = Convert.ToByte(this.dataLen & 0XFF);
                BufferTX[TcpDataBaseBit.lengthH] = Convert.ToByte((this.dataLen >> 8) & 0XFF);
                byte Check = 0;
                int max = this.dataLen + TcpDataBaseBit.Data;
                for (int i = 0; i < max; i++)
                {
                    Check = Convert.ToByte(Check ^ BufferTX[i]);
                }
                // AddData advances dataLen, so the recomputed max includes both trailer bytes.
                AddData(Check);
                AddData(0x03);
                max = this.dataLen + TcpDataBaseBit.Data;
                byte[] sdata = new byte[max];
                Array.ConstrainedCopy(BufferTX, 0, sdata, 0, max);
                return sdata;
            }
        }
    }
}
