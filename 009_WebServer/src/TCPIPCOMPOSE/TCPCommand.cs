/*
 * Names controller command codes as values of the byte type, which keeps every value in 0–255 and
 * lets a member cast straight to one byte. The values are sparse and fixed, so a new member needs
 * an unused number, and renumbering one changes what any cast produces.
 */
namespace TCPIPCOMPOSE
{
    /// <summary>
    /// 控制器命令字（数值同 TcpBaseData 所用）
    /// </summary>
    public enum TCPCommand : byte
    {
        GP_RESET = 4,
        GP_RESTART = 5,
        GP_WRITE_TEMP = 7,
        GP_WRITE_TIMEZONE = 13,
        GP_WRITE_WEEK = 15,
        GP_UPDATE_DATA = 17,
        GP_UPDATE_RESTART = 18,
        GP_DELETE_RECORD = 23,
        GP_ALARM = 24,
        GP_FIRE = 25,
        GP_OPEN = 44,
        GP_OPEN_ALWAYS = 45,
        GP_CLOSE = 46,
        GP_BAN_ACCESS = 47,
        GP_REQUEST_HEARTBEAT = 86,
        GP_ACCESS_EX = 90,
        GP_WRITE_PARA_EX = 97,
        GP_ADD_RECORD = 98,
        GP_WRITE_PARA = 99,
        GP_WRITE_TESTA = 100,
        GP_WRITE_COMM = 101,
        GP_WRITE_COMM2 = 102,
        GP_WRITE_COMM4 = 103,
        GP_LOCK_OPERATION_EX = 115,
        GP_PADDING_VOICE = 128,
        GP_PADDING_LCD = 130,
        GP_PADDING_LCD_PAGE = 131,
        GP_ADD_RECORDS = 137,
        GP_DOOR_TODATA = 177,
    }
}
