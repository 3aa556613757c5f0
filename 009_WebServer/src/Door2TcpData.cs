/*
 * Builds the binary EmpCardAdd frame for one card on this controller type. The frame holds a
 * zero-based index, the card number, the PIN, four time-zone slots, and either an end date and
 * time or a status byte. An optional name and a checksum follow, and only the filled bytes are
 * returned.
 */
using System.Collections;
namespace WebServer
{
    /// <summary>
    ///  控制器
    /// </summary>
    public class Door2TcpData : TcpBaseData
    {
        #region 增加删除更新人员等数据

        public override byte[] AddCard(uint Index, string CardNo, string Pin, string Name, string QRCode, string ChinaCard, byte[] TZSelected, byte Status, System.DateTime StartTime, System.DateTime EnddTime, MPullPublicParam pp, System.Collections.Hashtable data = null)
        {
            TCPDataHandle tcp = new TCPDataHandle();
            byte[] buf = new byte[BufferTXLen];
            uint i = 0;
            // Index is one-based and is sent zero-based, low byte first: Index 300 gives 299 =
            // 0x012B, sent as 0x2B, 0x01. Index 0, or any value whose zero-based form exceeds
            // 65535, makes Convert.ToByte throw.
            int EmpInx = (int)(Index - 1);
            //设备指令
            if (string.IsNullOrEmpty(Pin)) Pin = "1234";
            tcp.SetBufCommand((byte)TCPDataHandle.Commands.EmpCardAdd, ref i, buf);
            //序号
            tcp.PutBuf(System.Convert.ToByte(EmpInx & 0xFF), ref i, buf);
            tcp.PutBuf(System.Convert.ToByte(EmpInx >> 8), ref i, buf);
            //卡号2字节
            tcp.PutBufCard(CardNo, ref i, buf);
            //密码
            if (pp.isCardorPIN)
                tcp.PutBufPin4(Pin, ref i, buf);
            else
                tcp.PutBufPin2(Pin, ref i, buf);

            //时段开门组
            tcp.AddTZ(TZSelected, 4, ref i, buf);

            //截止日期
            if (pp.isEndDate)
            {
                tcp.PutBufDate(EnddTime, ref i, buf);
                tcp.PutBuf(System.Convert.ToByte(EnddTime.Hour), ref i, buf);
                tcp.PutBuf(System.Convert.ToByte(EnddTime.Minute), ref i, buf);
            }
            else
            {
                // Without an end date, four zero bytes are written and the Status byte is sent in
                // place of the date, hour and minute.
                tcp.PutBuf0(4, ref i, buf);
                tcp.PutBuf(System.Convert.ToByte(Status), ref i, buf);
            }

            if (pp.isShowName)
            {
                if (pp.isNameUtf8)
                {
                    tcp.PutBufCardNameUtf8(Name, ref i, buf);
                }
                else
                {
                    tcp.PutBufCardName(Name, ref i, buf);
                }
            }
            tcp.BuildCS(ref i, buf);

            // buf has BufferTXLen bytes; copying only the first i bytes drops the unused tail.
            byte[] data1 = new byte[i];
            System.Array.Copy(buf, data1, i);

            return data1;
        }
        #endregion

    }
}
