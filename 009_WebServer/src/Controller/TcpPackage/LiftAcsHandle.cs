/*
 * Builds 64-bit floor masks in which bit n-1 stands for floor n.
 */
namespace WebServer.Controller.TcpPackage
{
    public class LiftAcsHandle
    {
        /// <summary>
        /// 設置指定位置的位值為1
        /// </summary>
        public static ulong SetFloorBit(ulong currentValue, int floorNumber)
        {
            // Floors outside 1 to 64 leave the value unchanged.
            if (floorNumber < 1 || floorNumber > 64)
                return currentValue;

            int bitPosition = floorNumber - 1;
            ulong bitMask = 1UL << bitPosition;
            return currentValue | bitMask;
        }

        // 使用示例
        public static void Example()
        {
            ulong floorBits = 0;
            floorBits = SetFloorBit(floorBits, 1);  // 1楼
            floorBits = SetFloorBit(floorBits, 5);  // 5楼
            // Floors 1 and 5 give 0x11, printed as 0000000000000011.
            string hexString = floorBits.ToString("X16");
        }
    }
}
