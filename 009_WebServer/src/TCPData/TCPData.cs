/*
 * Decodes a device's binary event record into RRequestHead. RequestHeadBuf2Struct maps the buffer
 * onto RTCPRequestData and reports a length derived from its len field through Valuelen. It then
 * lets TCPBufAndStruct.SupplementLen adjust the buffer, maps it again, and copies the serial, ID,
 * reader bit, door, event type, timestamp and card value into the result.
 */
using System;
using System.Text;

namespace TCPData
{
    public struct RRequestHead   //'接受数据的结构
    {
        /// <summary>
        /// RequestHeadBuf2Struct never sets Online, DoorStatus or Alarm, so they keep false and 0.
        /// </summary>
        public bool Online;
        public DateTime Datetime;
        public string SerialNo;
        public string ID;
        public byte DoorStatus;
        public byte Reader;
        public byte Door;
        public byte EventType;
        public byte Alarm;
        public string Value;

        /// <summary>
        /// 解析设备返回的数据
        /// </summary>
        /// <param name="buffer">下位机返回的数据</param>
        /// <param name="Valuelen">匹配数据长度</param>
        public static RRequestHead RequestHeadBuf2Struct(ref byte[] buffer, ref int Valuelen)
        {
            RTCPRequestData THead = new RTCPRequestData();
            THead = (RTCPRequestData)TCPBufAndStruct.ByteToStruct(buffer, typeof(RTCPRequestData));
            // Subtracts the fixed 43 bytes (6+10+7+16+4), so len 75 gives 32; results over 2048
            // become 0, but a len below 43 gives a negative value.
            Valuelen = THead.len - (6 + 10 + 7 + 16 + 4);
            if (Valuelen > 2048)
                Valuelen = 0;
            // After the clamp, Valuelen is at most 2048, so this block runs on every call.
            if (Valuelen < 2098)
            {
                int nBufferlen = 0;//正确长度
                TCPBufAndStruct.SupplementLen(ref buffer, ref nBufferlen);
            }
            // Mapped again because SupplementLen takes the buffer by ref; Valuelen keeps the value
            // from the first mapping.
            THead = (RTCPRequestData)TCPBufAndStruct.ByteToStruct(buffer, typeof(RTCPRequestData));

            RRequestHead mStructData = new RRequestHead();
            mStructData.SerialNo = System.Text.Encoding.ASCII.GetString(THead.Serial);
            mStructData.ID = System.Text.Encoding.ASCII.GetString(THead.ID);
            // Keeps only bit 0, so Reader is 0 or 1, e.g. 0x03 gives 1.
            mStructData.Reader = System.Convert.ToByte(THead.Reader & 0x01);
            mStructData.Door = (byte)THead.door;
            mStructData.EventType = (byte)THead.DataType;
            // The time bytes run from the year at index 0 through second, minute, hour and day to
            // the month at index 5; the year byte is an offset from 2000.
            byte tem_Month = THead.DateTime[5];
            byte tem_day = THead.DateTime[4];
            byte tem_hour = THead.DateTime[3];
            byte tem_minute = THead.DateTime[2];
            byte tem_second = THead.DateTime[1];
            int tem_year = THead.DateTime[0] + 2000;
            mStructData.Datetime = TCPBufAndStruct.GetDatetime(tem_Month, tem_day, tem_hour, tem_minute, tem_second, tem_year);
            mStructData.Value = System.Convert.ToString(THead.Card);
            return mStructData;
        }
    }
}
