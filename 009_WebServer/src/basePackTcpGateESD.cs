/*
 * Specialises basePack for ESD gate controllers. Card end dates are written through PutTimeTcpESD
 * together with the ESD mode. An event's door byte is decoded into a list value stored in
 * GESDValue: its high nibble selects the test item, its low nibble the result, and
 * ESD4BitResultToListValue looks the pair up in a fixed table.
 */
namespace WebServer
{
    public class basePackTcpGateESD : basePack
    {
        #region 构造
        /// <summary>
        /// 管理类
        /// </summary>
        /// <param name="_mediator"></param>
        public basePackTcpGateESD(Mediator _mediator)
            : base(_mediator)
        { }


        /// <summary>
        /// Passes the ESD mode through to the date writer alongside the end date.
        /// </summary>
        protected override void SetEmpEndDate(System.DateTime dateTime, int ESDMedel = 0)
        {
            PutTimeTcpESD(dateTime, ESDMedel);
        }

        /// <summary>
        /// 设置ESD修改项
        /// </summary>
        /// <param name="vEvent"></param>
        protected override void SetGESDValue(RAcsEvent vEvent)
        {
            // The high nibble is the test item and the low nibble the result: Door 0x72 gives item
            // 7, result 2 and list value 10.
            byte DoorByte = System.Convert.ToByte(vEvent.Door);
            byte tal = (byte)((DoorByte >> 4) & 0x0f);
            byte result = (byte)(DoorByte & 0x0f);
            int vresult = ESD4BitResultToListValue(tal, result);
            vEvent.GESDValue = vresult;
        }
        #endregion

        /// <summary>
        /// ESD设备4子节的值转液晶模块对应列表值
        /// </summary>
        /// <param name="TestItem"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        private int ESD4BitResultToListValue(byte TestItem, byte result)
        {
            // Stays -1 for an item outside 3–7 or a result not listed under its item; for example
            // item 4 with result 1 gives -1.
            int vresult = -1;
            switch (TestItem)
            {
                // Under every item, the result equal to the item number is listed first and result
                // 0 last: item 5 with result 5 gives 18, and with result 0 gives 17.
                case 3:
                    switch (result)
                    {
                        case 0x03:
                            vresult = 3;
                            break;
                        case 0x02:
                            vresult = 4;
                            break;
                        case 0x01:
                            vresult = 5;
                            break;
                        case 0x00:
                            vresult = 6;
                            break;
                    }
                    break;
                case 4:
                    switch (result)
                    {
                        case 0x04:
                            vresult = 1;
                            break;
                        case 0x00:
                            vresult = 2;
                            break;
                    }
                    break;
                case 5:
                    switch (result)
                    {
                        case 0x05:
                            vresult = 18;
                            break;
                        case 0x01:
                            vresult = 16;
                            break;
                        case 0x04:
                            vresult = 15;
                            break;
                        case 0x00:
                            vresult = 17;
                            break;
                    }
                    break;
                case 6:
                    switch (result)
                    {
                        case 0x06:
                            vresult = 22;
                            break;
                        case 0x04:
                            vresult = 19;
                            break;
                        case 0x02:
                            vresult = 20;
                            break;
                        case 0x00:
                            vresult = 21;
                            break;
                    }
                    break;
                case 7:
                    switch (result)
                    {
                        case 0x07:
                            vresult = 7;
                            break;
                        case 0x01:
                            vresult = 8;
                            break;
                        case 0x04:
                            vresult = 9;
                            break;
                        case 0x02:
                            vresult = 10;
                            break;
                        case 0x06:
                            vresult = 11;
                            break;
                        case 0x03:
                            vresult = 12;
                            break;
                        case 0x05:
                            vresult = 13;
                            break;
                        case 0x00:
                            vresult = 14;
                            break;
                    }
                    break;
            }
            return vresult;
        }

    }
}
