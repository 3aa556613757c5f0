/*
 * Wraps the native LEDSender2010.dll library for .NET callers through P/Invoke. Public constants
 * mirror the library's mode, result, message and option codes, private static extern declarations
 * bind its entry points, and public Do_ instance methods forward to them, mostly unchanged. The
 * only instance state is m_startup: Do_LED_Startup sets it, and Do_LED_Cleanup reaches the native
 * cleanup only when it is set. A few members add logic: Do_LED_GetNotifyParam moves payload data
 * through a file into a managed buffer, and helpers encode and decode board-parameter bytes and
 * fill TSystemTime. Program content is built as a root/chapter/region/leaf tree of objects through
 * the Make and Add calls.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace TALSATOR
{
    // 主类
    public class CLEDSender
    {
        // *          device_type 的合法值及含义                                      *
        // *  DEVICE_TYPE_UDP                     FULL_UDP 通讯模式                   *
        // *  DEVICE_TYPE_WAN                     半双工 UDP 通讯模式, 基于多个DTU   *
        // *  DEVICE_TYPE_WSVR                    半双工 UDP 通讯模式, 基于服务端     *
        // *  DEVICE_TYPE_COM                     COM 串行通讯模式, 基于多个DTU       *
        // *  DEVICE_TYPE_TCP                     WIFI直连模式                         *

        public const UInt16 DEVICE_TYPE_COM         = 0;        // COM 串行通讯模式
        /// <summary>
        /// The DEVICE_TYPE_ values are plain UInt16 numbers from 0 to 4 rather than an enum, so
        /// nothing in this class checks that a caller uses one of them; they are the device_type
        /// codes listed in the comment block above.
        /// </summary>
        public const UInt16 DEVICE_TYPE_UDP         = 1;        // UDP 通讯模式
        public const UInt16 DEVICE_TYPE_WAN         = 2;        // WAN 通讯模式
        public const UInt16 DEVICE_TYPE_WSVR        = 3;        // WSVR 通讯模式，专门基于多网卡内置服务器
        public const UInt16 DEVICE_TYPE_TCP         = 4;        // WIFI直连模式

        // *          COM 串口的通讯波特率值的含义                    *

        public const UInt16 SBR_57600       = 0;
        /// <summary>
        /// Baud-rate codes are indexes ordered from fastest to slowest, not the rates themselves:
        /// code 0 stands for 57600 and code 3 for 9600, so passing the literal 9600 is not one of
        /// these codes.
        /// </summary>
        public const UInt16 SBR_38400       = 1;
        public const UInt16 SBR_19200       = 2;
        public const UInt16 SBR_9600        = 3;

        // *          reset_display 的入参: 三种 NOTIFY 模式含义           *

        public const UInt32 NOTIFY_BLOCK    = 0;        // 非通知模式, 该方式同步执行, SDK 函数返回前处于阻塞等待状态
                                        // 直到对应的通讯操作完成, 才会将控制权交还给调用者线程. 
        public const UInt32 NOTIFY_EVENT    = 1;        // 事件通知模式, 该方式会在函数入口处自动生成并传入一个事件句柄,
                                        // 随后对应的通讯操作以异步方式执行; 而通讯操作的完成通知事件信号,
                                        // 则由 SDK 函数兑现. 调用者线程调用 CLEDSender::wait 就可以判断
                                        // 对应的通讯操作是否完成, 这个方式不需要手工管理句柄的放弃和关闭
        public const UInt32 NOTIFY_QUEUE    = 2;        // 队列通知模式, 该方式绑定一个调用者指定的句柄, 这个句柄必须
                                        // 基于线程消息队列的完成端口, 对应的通讯操作以异步方式执行; 
                                        // 而通讯操作的完成通知, 则由 SDK 函数通过消息队列的方式兑现. 
                                        // 调用者线程可以通过调用 WaitMessage 或者 GetMessage 类似的
                                        // 函数进行判断, 这个方式也不需要手工管理对象句柄/描述符的生命周期
        public const UInt32 NOTIFY_DETECT   = 3;        // DETECT检测，此属性表明SDK函数执行的是一个不要求时效的后台
								        // 通讯操作，不需要将操作结果回传调用者进程，这一般是由于
								        // 操作的时效性已经无法满足要求

        // *         LED_GetNotifyParam 入参: 通知信号附加参数含义         *

        public const int R_OK                = 0; 
        /// <summary>
        /// Result codes run consecutively from R_OK (0) to R_RX_COMPLETE (13), so any nonzero value
        /// signals one of the listed conditions or a value outside this table; they are int, while
        /// the LM_ and PKC_ groups below are UInt16.
        /// </summary>
        public const int R_INVALID_DEV       = 1;
        public const int R_BUSY              = 2;  
        public const int R_TIMEOUT           = 3;    
        public const int R_TX_PROGRESS       = 4;     
        public const int R_RX_PROGRESS       = 5;     
        public const int R_OUTOFSERVICE      = 6;
        public const int R_WANOFFLINE        = 7;  
        public const int R_DATA_INVALID      = 8; 
        public const int R_UDPMODE_ONLY      = 9;
        public const int R_DETECT            = 10;
        public const int R_SNAP_FAILED       = 11;
        public const int R_SAVEFILE_FAILED   = 12;
        public const int R_RX_COMPLETE       = 13;

        /// <summary>
        /// LM_ message kinds are numbered from 1, so 0 matches none of them; LM_NOTIFY and the two
        /// progress kinds are the ones whose trailing comments describe extra data in parameter2.
        /// </summary>
        public const UInt16 LM_RX_COMPLETE             = 1;       // 接收完成
        public const UInt16 LM_TX_COMPLETE             = 2;       // 发送完成
        public const UInt16 LM_RESPOND                 = 3;       // 发送后正确响应
        public const UInt16 LM_TIMEOUT                 = 4;       // 发送后接收超时
        public const UInt16 LM_NOTIFY                  = 5;       // 接收到非对应上行通知，parameter2是其功能码
        public const UInt16 LM_PARAM                   = 6;       // 应答帧的参数
        /// <summary>
        /// Because current and total are 8 bits each, a progress report of this form can express at
        /// most 255 parts: 3 of 10 fits, but a total of 300 cannot be carried.
        /// </summary>
        public const UInt16 LM_TX_PROGRESS             = 7;       // 进度, parameter2: 8位当前序号, 8位总数
        public const UInt16 LM_RX_PROGRESS             = 8;       // 进度, parameter2: 8位当前序号, 8位总数

        public const UInt16 RESULT_FLASH               = 255;     // parameter2成员值为FF表明LED未安装flash

        // *                 协议规定的向上通信的功能码                  *

        public const UInt16 PKC_RESPOND                = 3;       // 一般帧的应答
        public const UInt16 PKC_QUERY                  = 4;       // 查询访问帧的应答
        public const UInt16 PKC_OVERFLOW               = 5;       // 内存溢出的应答
        public const UInt16 PKC_ADJUST_TIME            = 6;       // 时钟校正应答
        public const UInt16 PKC_GET_PARAM              = 7;       // 读取屏参数的应答
        public const UInt16 PKC_SET_PARAM              = 8;       // 设置屏参数的应答
        public const UInt16 PKC_GET_POWER              = 9;       // 查询开关机的应答
        public const UInt16 PKC_SET_POWER              = 10;      // 设置开关机的应答
        public const UInt16 PKC_GET_BRIGHT             = 11;      // 查询屏亮度的应答
        public const UInt16 PKC_SET_BRIGHT             = 12;      // 设置屏亮度的应答
        /// <summary>
        /// These two codes lie far outside the 3 to 12 run but still fit in UInt16, whose range
        /// ends at 65535.
        /// </summary>
        public const UInt16 PKC_GET_DISPLAY            = 8925;    // 读取屏实际播出内容
        public const UInt16 PKC_GET_SNAPSHOT           = 8999;    // 屏幕截图


        /// <summary>
        /// Passed as the int value argument of Do_LED_SetPower or Do_WSVR_SetPower; ON is 1 and OFF
        /// is 0.
        /// </summary>
        public const int LED_POWER_ON                  = 1;       // LED屏点亮电源
        public const int LED_POWER_OFF                 = 0;       // LED屏关闭电源


        // *             AddChapter/AddLeaf 的 wait 参数的合法值和含义       *
        public const UInt16 WAIT_USE_TIME              = 0;       // 由 time 指定的时间停留
        /// <summary>
        /// wait is declared UInt16 in MakeChapter, MakeLeaf, AddChapter, AddChapterEx and AddLeaf
        /// to match these constants; with WAIT_CHILD the time argument is still forwarded, but per
        /// the trailing comment the child objects decide how long the stay lasts.
        /// </summary>
        public const UInt16 WAIT_CHILD                 = 1;       // 由子对象决定时间停留

        /// <summary>
        /// Integer booleans for flag-like arguments such as transparent, cdotvisible or wordwrap,
        /// which the imports declare as int rather than bool.
        /// </summary>
        public const int V_FALSE                    = 0;
        public const int V_TRUE                     = 1;

        /// <summary>
        /// Color modes start at 1, so 0 is not among them; the same code goes to ColorMode in
        /// MakeRoot, MakeChapter, MakeRegion, MakeLeaf and MakeObject, and to color_mode in
        /// LED_Preview_File.
        /// </summary>
        public const int COLOR_MODE_MONO            = 1;
        public const int COLOR_MODE_DOUBLE          = 2;
        public const int COLOR_MODE_FULL            = 3;
        public const int COLOR_MODE_THREE           = 4;

        // MakeObject 参数 RootType 的合法值
	    public const int ROOT_UPDATE				= 19;
	    public const int ROOT_FONTSET				= 20;                    
	    public const int ROOT_PLAY                  = 33;
	    public const int ROOT_DOWNLOAD              = 34;
	    public const int ROOT_PLAY_CHAPTER          = 35;
	    public const int ROOT_PLAY_REGION           = 37;
	    public const int ROOT_PLAY_LEAF             = 39;
	    public const int ROOT_PLAY_OBJECT           = 41;

        // MakeXX 系列函数的 ActionMode 参数合法值
        public const int ACTMODE_INSERT             = 0;        // 插入模式下，新生成的对象会位于老对象前面
        public const int ACTMODE_REPLACE            = 1;        // 替换模式下，新生成的对象会覆盖老对象

        // MakeRoot 参数 survive 合法值
        public const int SURVIVE_ALWAYS             = (-1);


        // 字形的全局属性
        public const int WFS_NONE                           = 0;           // 汉字没有特殊格式
        /// <summary>
        /// Each WFS_ value is a single bit (1, 2, 4, 8), so styles combine with the | operator:
        /// bold plus underline is 1 | 4 = 5, bold plus italic plus strikeout is 1 | 2 | 8 = 11, and
        /// WFS_NONE (0) clears them all; the sum goes to a fontstyle argument.
        /// </summary>
        public const int WFS_BOLD                           = 1;           // 汉字用粗体
        public const int WFS_ITALIC                         = 2;           // 汉字用斜体
        public const int WFS_UNDERLINE                      = 4;           // 汉字添加下划线
        public const int WFS_STRIKEOUT                      = 8;                 // 汉字添加删除线

        // 16点和24点的汉字集
        public const int FONT_SET_16                        = 0;           // 基于 16 点汉字显示
        /// <summary>
        /// Passed as the fontset argument of AddString and AddChildString, which take no font name
        /// or size; the text is drawn from the 16-point or 24-point character set.
        /// </summary>
        public const int FONT_SET_24                        = 1;           // 基于 24 点汉字显示

        // 计时器的取值方式
        public const int CT_COUNTUP                         = 0;           // 计时器正向计数
        /// <summary>
        /// Counter type for the type argument of AddCounter, used together with the TSystemTime
        /// basetime that AddCounter takes by reference.
        /// </summary>
        public const int CT_COUNTDOWN                       = 1;           // 计时器反向计数

        // CT_COUNTUP_EX/CT_COUNTDOWN_EX 计数器支持基于多个基准时间点进行正/反计数，
        // 下述是为其定制时候显示格式，而不是针对时分秒显示格式
        public const int CT_COUNTUP_EX                       = 2;           // 计时器多基准时间点正向计数
        /// <summary>
        /// Values 2 and 3 continue the 0/1 sequence above, so the counter type is a plain index and
        /// cannot be combined like a bit mask.
        /// </summary>
        public const int CT_COUNTDOWN_EX                     = 3;           // 计时器多基准时间点反向计数

        // 计时器的显示格式
        public const int CF_HNS                             = 0;           // 小时、分钟、秒
        /// <summary>
        /// Passed as AddCounter's format argument: values 0 to 5 pick which of hours, minutes and
        /// seconds are shown, while 6 to 9 express the whole count in one unit, a group the
        /// trailing comment sets aside for countdowns.
        /// </summary>
        public const int CF_HN                              = 1;           // 小时、分钟
        public const int CF_NS                              = 2;           // 分钟、秒
        public const int CF_H                               = 3;           // 小时
        public const int CF_N                               = 4;           // 分钟
        public const int CF_S                               = 5;           // 秒
        public const int CF_DAY                             = 6;           // 基于天数       -- 从这往后以下三个准备用于倒计时中
        public const int CF_HOUR                            = 7;           // 基于小时数
        public const int CF_MINUTE                          = 8;           // 基于分钟数
        public const int CF_SECOND                          = 9;           // 基于秒数

        // 时钟样式
        public const int SHAPE_RECTANGLE                    = 0;           // 矩形
        /// <summary>
        /// Shape codes go to AddShape's shape argument and AddClock's bordershape; Do_AddBackground
        /// always passes SHAPE_RECTANGLE.
        /// </summary>
        public const int SHAPE_ROUNDRECT                    = 1;           // 圆角矩形
        public const int SHAPE_CIRCLE                       = 2;           // 圆形
 
        // CHAPTER 的可选播出日
        public const int SCHEDULE_WEEK_SUN                   = 1;          // 星期天播出
        /// <summary>
        /// Each weekday is one bit with Sunday lowest, so days combine with |: Monday, Wednesday
        /// and Friday give 2 | 8 | 32 = 42, Saturday and Sunday give 1 | 64 = 65, and all seven
        /// give 127; the sum is AddChapterEx's week argument.
        /// </summary>
        public const int SCHEDULE_WEEK_MON                   = 2;          // 星期一播出
        public const int SCHEDULE_WEEK_TUE                   = 4;          // 星期二播出
        public const int SCHEDULE_WEEK_WED                   = 8;          // 星期三播出
        public const int SCHEDULE_WEEK_THU                  = 16;          // 星期四播出
        public const int SCHEDULE_WEEK_FRI                  = 32;          // 星期五播出 
        public const int SCHEDULE_WEEK_SAT                  = 64;          // 星期六播出

        /// <summary>
        /// Set only in Do_LED_Startup and read only in Do_LED_Cleanup; no member of this class
        /// resets it to false, so once startup was called, every later cleanup call on the same
        /// instance reaches LED_Cleanup.
        /// </summary>
        private bool m_startup;
		
        // DLL Import

        // *******************************************************************************
        // * * * * * * * *  DLL 导入部分 - 全局函数         * * * * * * * * * * * * * * *
        // *******************************************************************************

        [DllImport("LEDSender2010.dll", EntryPoint = "LED_DisableTextShadow")]
        private static extern void LED_DisableTextShadow();                         // 关闭文本自动阴影
        /// <summary>
        /// All imports rely on DllImport defaults: string arguments are marshaled as
        /// null-terminated ANSI strings, byte arrays as a pointer to their first element and ref
        /// structs as a pointer to the caller's struct, so each declared type must match the native
        /// width (int 32-bit, UInt16 16-bit).
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "LED_Startup")]
        private static extern int LED_Startup();                                    // SDK 初始化函数，程序开始处执行一次
        /// <summary>
        /// Reached only through Do_LED_Cleanup, which skips it unless Do_LED_Startup was called on
        /// the same instance.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "LED_Cleanup")]
        private static extern int LED_Cleanup();                                    // SDK 清理函数，程序结束处执行一次

        // *******************************************************************************
        // * * * * * * * * DLL 导入部分 - 存放常规操作结果通知结果参数的相关函数部分  * * *
        // *******************************************************************************

        [DllImport("LEDSender2010.dll", EntryPoint = "LED_GetNotifyParam_BufferSize")]
        private static extern int LED_GetNotifyParam_BufferSize(int index);         // 获取数据量大小
        /// <summary>
        /// data_buffer is a raw pointer, but the only caller here passes IntPtr.Zero and takes the
        /// payload through data_file; notify_param is passed by reference, so the native side works
        /// directly on the caller's TNotifyParam.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "LED_GetNotifyParam")]
        private static extern int LED_GetNotifyParam(int index, ref TNotifyParam notify_param,
                                                     System.IntPtr data_buffer, string data_file); // 基于数据缓冲区或数据文件，顺便获取参数

        // *******************************************************************************
        // * * * * * * * * * * * * * * * * DLL 导入部分 - 对 LED 屏的控制  * * * * * * *
        // *******************************************************************************

        [DllImport("LEDSender2010.dll", EntryPoint = "LED_ResetDisplay")]
        private static extern int LED_ResetDisplay(ref TSenderParam param);         // 复位 LED

        [DllImport("LEDSender2010.dll", EntryPoint = "LED_GetBoardParam")]
        private static extern int LED_GetBoardParam(ref TSenderParam param);        // 读取屏参数
        /// <summary>
        /// The raw board-parameter bytes and their count are passed separately; the
        /// EncodeBoardParam_ helpers below write width at bytes 0 and 1, height at 2 and 3 and the
        /// four address parts at 22 to 25 of such a buffer.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "LED_SetBoardParam")]
        private static extern int LED_SetBoardParam(ref TSenderParam param,
                                                    byte[] buffer, int size);       // 设置屏参数

        /// <summary>
        /// Like LED_GetDisplay below, the result is tied to a file name given as an ANSI string
        /// rather than to a managed buffer.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "LED_GetSnapShot")]
        private static extern int LED_GetSnapShot(ref TSenderParam param, string filename); // 获取屏体实际画面

        [DllImport("LEDSender2010.dll", EntryPoint = "LED_GetDisplay")]
        private static extern int LED_GetDisplay(ref TSenderParam param, string filename); // 获取屏体实际显示内容

        [DllImport("LEDSender2010.dll", EntryPoint = "LED_Preview_File")]
        private static extern int LED_Preview_File(string preview_app,
                                                    int width, int height,
                                                    int color_mode, string filename); // LED 预览
        [DllImport("LEDSender2010.dll", EntryPoint = "LED_SetPower")]
        private static extern int LED_SetPower(ref TSenderParam param, int value);  // 设置开关机

        /// <summary>
        /// Each WSVR_ control call mirrors an LED_ call but takes TSenderParamEx instead of
        /// TSenderParam, so the caller picks the variant that matches the parameter struct it
        /// built.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "WSVR_SetPower")]
        private static extern int WSVR_SetPower(ref TSenderParamEx param, int value); // 设置开关机

        [DllImport("LEDSender2010.dll", EntryPoint = "LED_GetPower")]
        private static extern int LED_GetPower(ref TSenderParam param);             // 读取开关机

        [DllImport("LEDSender2010.dll", EntryPoint = "WSVR_GetPower")]
        private static extern int WSVR_GetPower(ref TSenderParamEx param);          // 读取开关机

        [DllImport("LEDSender2010.dll", EntryPoint = "LED_SetBright")]
        private static extern int LED_SetBright(ref TSenderParam param, int value); // 设置屏亮度

        [DllImport("LEDSender2010.dll", EntryPoint = "WSVR_SetBright")]
        private static extern int WSVR_SetBright(ref TSenderParamEx param, int value); // 设置屏亮度
		
        [DllImport("LEDSender2010.dll", EntryPoint = "LED_GetBright")]
        private static extern int LED_GetBright(ref TSenderParam param);            // 读取屏亮度

        [DllImport("LEDSender2010.dll", EntryPoint = "WSVR_GetBright")]
        private static extern int WSVR_GetBright(ref TSenderParamEx param);         // 读取屏亮度
		
        [DllImport("LEDSender2010.dll", EntryPoint = "LED_AdjustTime")]
        private static extern int LED_AdjustTime(ref TSenderParam param);           // 校正 LED 时间

        [DllImport("LEDSender2010.dll", EntryPoint = "WSVR_AdjustTime")]
        private static extern int WSVR_AdjustTime(ref TSenderParamEx param);        // 校正 LED 时间
		
        [DllImport("LEDSender2010.dll", EntryPoint = "LED_AdjustTimeEx")]
        private static extern int LED_AdjustTimeEx(ref TSenderParam param, ref TSystemTime time);   // 校正 LED 时间

        /// <summary>
        /// index is forwarded as an int; LED_SendToScreen and WSVR_SendToScreen differ only in the
        /// parameter struct they take.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "LED_SendToScreen")]
        private static extern int LED_SendToScreen(ref TSenderParam param, int index);  // 发送播出内容到屏

        [DllImport("LEDSender2010.dll", EntryPoint = "WSVR_SendToScreen")]
        private static extern int WSVR_SendToScreen(ref TSenderParamEx param, int index);  // 发送播出内容到屏
		
        /// <summary>
        /// The same entry point is imported twice: this string overload lets the marshaler convert
        /// the text to ANSI, while the byte[] overload below passes bytes the caller already
        /// encoded, as Do_LED_SetFontsetImport_utf8 does.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "LED_SetFontsetImport")]       // 设置汉字
        private static extern int LED_SetFontsetImport(ref TSenderParam param, int index, string str);

        [DllImport("LEDSender2010.dll", EntryPoint = "LED_SetFontsetImport")]
        private static extern int LED_SetFontsetImport(ref TSenderParam param, int index, byte[] str);
		
        /// <summary>
        /// Started with a local port number and paired with LED_StopService, which returns nothing
        /// and so gives the caller no result to check.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "LED_StartService")]
        private static extern int LED_StartService(int localport);                  // 启动SDK内置服务
        [DllImport("LEDSender2010.dll", EntryPoint = "LED_StopService")]
        private static extern void LED_StopService();                               // 停止SDK内置服务

        /// <summary>
        /// list is a raw unmanaged pointer with no size passed alongside it, so the caller
        /// allocates that memory and keeps it valid for the whole call.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "LED_GetHeartbeatList")]
        private static extern int LED_GetHeartbeatList(IntPtr list, string filename);  // 获取心跳信息

        // *******************************************************************************
        // * * * * * * * * * * * * * * * * 生成参数包  * * * * * * * * * * * * * * * * *
        // *******************************************************************************

        [DllImport("LEDSender2010.dll", EntryPoint = "LED_UDP_SenderParam")]
        private static extern int LED_UDP_SenderParam(int param_index, int locport, string host,
                                                      int rmtport, int address, int notifymode,
                                                      int wmhandle, int wmmessage);

        [DllImport("LEDSender2010.dll", EntryPoint = "LED_COM_SenderParam")]
        private static extern int LED_COM_SenderParam(int paramindex, int comport, int baudrate, 
                                                        int address, int notifymode, 
                                                        int wmhandle, int wmmessage);

        [DllImport("LEDSender2010.dll", EntryPoint = "LED_SendToScreen2")]
        private static extern int LED_SendToScreen2(int param_index, int index);

        // *******************************************************************************
        // * * * * *  播出控制函数: 一个根三级播出树结构(1-根/3-章/区/节)和对象集 * * * * *
        // *******************************************************************************

        [DllImport("LEDSender2010.dll", EntryPoint = "MakeRoot")]
        private static extern int MakeRoot(int RootType, int ColorMode, int survive);
        /// <summary>
        /// The Make imports address the program tree by indexes: MakeChapter takes ChapterIndex,
        /// MakeRegion adds RegionIndex, MakeLeaf adds LeafIndex and MakeObject adds ObjectIndex, so
        /// each deeper level needs the indexes of every level above it plus the RootType and
        /// ActionMode.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "MakeChapter")]
        private static extern int MakeChapter(int RootType, int ActionMode,
                                              int ChapterIndex, int ColorMode,
                                              UInt32 time, UInt16 wait);      
        /// <summary>
        /// Besides its indexes, a region carries its own rectangle (left, top, width, height) and a
        /// border flag; MakeChapter and MakeLeaf instead take the time and wait pair.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "MakeRegion")]
        private static extern int MakeRegion(int RootType, int ActionMode,
                                              int ChapterIndex, int RegionIndex,
                                              int ColorMode,
                                              int left, int top, int width, int height,
                                              int border);
        [DllImport("LEDSender2010.dll", EntryPoint = "MakeLeaf")]
        private static extern int MakeLeaf(int RootType, int ActionMode,
                                              int ChapterIndex, int RegionIndex, int LeafIndex, int ColorMode,
                                              UInt32 time, UInt16 wait);
        [DllImport("LEDSender2010.dll", EntryPoint = "MakeObject")]
        private static extern int MakeObject(int RootType, int ActionMode,
                                              int ChapterIndex, int RegionIndex, int LeafIndex, int ObjectIndex,
                                              int ColorMode);

        // 1. [三层节目播出编辑函数]: AddChapter/AddRegion/AddLeaf
        [DllImport("LEDSender2010.dll", EntryPoint = "AddChapter")]
        private static extern int AddChapter(int num, UInt32 time, UInt16 wait);
        /// <summary>
        /// Extends AddChapter with scheduling: week takes a SCHEDULE_WEEK_ mask, and fromtime and
        /// totime are ANSI strings whose format the native side defines; priority and kind are
        /// forwarded as plain ints.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "AddChapterEx")]
        private static extern int AddChapterEx(int num, UInt32 time, UInt16 wait,
                                    int priority, int kind, int week, 
                                    string fromtime, string totime);
        /// <summary>
        /// Unlike MakeRegion, AddRegion takes no RootType, ActionMode or indexes, only num, a
        /// rectangle and border.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "AddRegion")]
        private static extern int AddRegion(int num, int left, int top, int width, int height, int border);
        [DllImport("LEDSender2010.dll", EntryPoint = "AddLeaf")]
        private static extern int AddLeaf(int num, UInt32 time, UInt16 wait);

        // 2. [LED 基本对象生成函数]: AddDateTime/AddClock/AddCounter
        [DllImport("LEDSender2010.dll", EntryPoint = "AddDateTime")]
        private static extern int AddDateTime(int num,
                                  int left, int top, int width, int height, int transparent,
                                  string fontname, int fontsize, int fontcolor, int fontstyle, 
                                  int year_offset, int month_offset, int day_offset, int sec_offset,
                                  string format);
        /// <summary>
        /// All arguments are positional and mix UInt32 and int colors (cdotcolor is int, the other
        /// dot and hand colors UInt32), so values must be passed in exactly this order with the
        /// matching types.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "AddClock")]
        private static extern int AddClock(int num,
                                    int left, int top, int width, int height, int transparent, 
                                    int offset,
                                    UInt32 bkcolor, UInt32 bordercolor, UInt32 borderwidth, int bordershape,
                                    string fontname, int fontsize, int fontcolor, int fontstyle, 
                                    int dotradius,
                                    int adotwidth, UInt32 adotcolor,
                                    int bdotwidth, UInt32 bdotcolor,
                                    int cdotvisible, int cdotwidth, int cdotcolor,
                                    int hourwidth, UInt32 hourcolor,
                                    int minutewidth, UInt32 minutecolor,
                                    int secondwidth, UInt32 secondcolor);


        /// <summary>
        /// basetime is passed by reference as a TSystemTime, which EncodeTime can fill; type takes
        /// a CT_ code and format a CF_ code.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "AddCounter")]
        private static extern int AddCounter(int num,
                                    int left, int top, int width, int height, int transparent, 
                                    int bkcolor,
                                    string fontname, int fontsize, int fontcolor, int fontstyle,
                                    int type, int format, ref TSystemTime basetime);

        /// <summary>
        /// profile and content are two separate ANSI strings whose syntax the native side defines;
        /// the trailing in, out and stop method, speed and time arguments follow the same pattern
        /// as the other area objects.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "AddTable")]
        private static extern int AddTable(int num, 
                                     int left, int top, int width, int height, int transparent,
                                     string profile, string content,
                                     int inmethod, int inspeed,
                                     int outmethod, int outspeed,
                                     int stopmethod, int stopspeed, int stoptime);

        // 3. [窗口对象生成函数]: AddWindows/AddChildWindow/AddChildPicture/AddChildText
        [DllImport("LEDSender2010.dll", EntryPoint = "AddWindows")]
        private static extern int AddWindows(int num, int left, int top, int width, int height, int transparent, int border);
        /// <summary>
        /// The AddChild calls take no left or top of their own, only alignment, and each adds one
        /// entry to window num created with AddWindows.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "AddChildWindow")]
        private static extern int AddChildWindow(int num, UInt32 dc, int width, int height,
                                          int alignment,
                                          int inmethod, int inspeed,
                                          int outmethod, int outspeed,
                                          int stopmethod, int stopspeed, int stoptime);

        [DllImport("LEDSender2010.dll", EntryPoint = "AddChildPicture")]
        private static extern int AddChildPicture(int num, string filename,
                                          int alignment,
                                          int inmethod, int inspeed,
                                          int outmethod, int outspeed,
                                          int stopmethod, int stopspeed, int stoptime);

        [DllImport("LEDSender2010.dll", EntryPoint = "AddChildText")]
        private static extern int AddChildText(int num, string str,
                                        string fontname, int fontsize, int fontcolor, int fontstyle,
                                        int wordwrap, int alignment,
                                        int inmethod, int inspeed,
                                        int outmethod, int outspeed,
                                        int stopmethod, int stopspeed, int stoptime);

        // 4. [多行文本/点阵字符窗口对象生成函数]: AddStrings/AddChildStrings
        [DllImport("LEDSender2010.dll", EntryPoint = "AddStrings")]
        private static extern int AddStrings(int num, int left, int top, int width, int height, int transparent, int border);
        /// <summary>
        /// fontset takes FONT_SET_16 or FONT_SET_24 and color a single int; no font name, size or
        /// style is involved, unlike AddChildText.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "AddChildString")]
        private static extern int AddChildString(int num, string str,
                                          int fontset, int color,
                                          int inmethod, int inspeed,
                                          int outmethod, int outspeed,
                                          int stopmethod, int stopspeed, int stoptime);

        // 5. [面积对象生成函数]:AddWindow/AddPicture/AddShape/AddText
        [DllImport("LEDSender2010.dll", EntryPoint = "AddWindow")]
        private static extern int AddWindow(int num,
                                    int left, int top, int width, int height, int transparent,
                                    UInt32 dc_window, int src_width, int src_height,
                                    int inmethod, int inspeed,
                                    int outmethod, int outspeed,
                                    int stopmethod, int stopspeed, int stoptime);
        /// <summary>
        /// Unlike AddChildPicture, AddPicture carries its own rectangle and transparent flag but no
        /// alignment.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "AddPicture")]
        private static extern int AddPicture(int num,
                                    int left, int top, int width, int height, int transparent,
                                    string filename,
                                    int inmethod, int inspeed,
                                    int outmethod, int outspeed,
                                    int stopmethod, int stopspeed, int stoptime);
        /// <summary>
        /// pencolor and brushcolor are separate arguments; Do_AddBackground passes the same color
        /// to both.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "AddShape")]
        private static extern int AddShape(int num,
                                    int left, int top, int width, int height, int transparent,
                                    int shape, int pencolor, int brushcolor,
                                    int inmethod, int inspeed,
                                    int outmethod, int outspeed,
                                    int stopmethod, int stopspeed, int stoptime);					
        [DllImport("LEDSender2010.dll", EntryPoint = "AddText")]
        private static extern int AddText(int num,
                                    int left, int top, int width, int height, int transparent,
                                    string str,
                                    string fontname, int fontsize, int fontcolor, int fontstyle,
                                    int inmethod, int inspeed,
                                    int outmethod, int outspeed,
                                    int stopmethod, int stopspeed, int stoptime);
        /// <summary>
        /// The text imports grow by inserting parameters: AddTextEx adds wordwrap and one
        /// alignment, AddTextEx2 splits alignment into halign and valign, AddTextEx3 also inserts
        /// frame and framecolor before str, and AddRichTextEx adds vspace and autoroll.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "AddTextEx")]
        private static extern int AddTextEx(int num,
                                    int left, int top, int width, int height, int transparent,
                                    string str,
                                    string fontname, int fontsize, int fontcolor, int fontstyle,
                                    int wordwrap, int alignment,
                                    int inmethod, int inspeed,
                                    int outmethod, int outspeed,
                                    int stopmethod, int stopspeed, int stoptime);
        [DllImport("LEDSender2010.dll", EntryPoint = "AddTextEx2")]
        private static extern int AddTextEx2(int num,
                                    int left, int top, int width, int height, int transparent,
                                    string str,
                                    string fontname, int fontsize, int fontcolor, int fontstyle,
                                    int wordwrap, int halign, int valign,
                                    int inmethod, int inspeed,
                                    int outmethod, int outspeed,
                                    int stopmethod, int stopspeed, int stoptime);

        [DllImport("LEDSender2010.dll", EntryPoint = "AddTextEx3")]
        private static extern int AddTextEx3(int num,
                                    int left, int top, int width, int height, int transparent,
                                    int frame, int framecolor,
                                    string str,
                                    string fontname, int fontsize, int fontcolor, int fontstyle,
                                    int wordwrap, int halign, int valign,
                                    int inmethod, int inspeed,
                                    int outmethod, int outspeed,
                                    int stopmethod, int stopspeed, int stoptime);

        [DllImport("LEDSender2010.dll", EntryPoint = "AddRichTextEx")]
        private static extern int AddRichTextEx(int num,
                                    int left, int top, int width, int height, int transparent,
                                    string str,
                                    string fontname, int fontsize, int fontcolor, int fontstyle,
                                    int wordwrap, int vspace, int halign, int valign, int autoroll,
                                    int inmethod, int inspeed,
                                    int outmethod, int outspeed,
                                    int stopmethod, int stopspeed, int stoptime);

        /// <summary>
        /// str and fontname are byte arrays, so no string conversion happens here: the caller
        /// supplies text already encoded in whatever form the native side reads.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "AddTextW")]
        private static extern int AddTextW(int num,
                                    int left, int top, int width, int height, int transparent,
                                    byte[] str,
                                    byte[] fontname, int fontsize, int fontcolor, int fontstyle,
                                    int inmethod, int inspeed,
                                    int outmethod, int outspeed,
                                    int stopmethod, int stopspeed, int stoptime);
        [DllImport("LEDSender2010.dll", EntryPoint = "AddString")]
        private static extern int AddString(int num,
                                    int left, int top, int width, int height, int transparent,
                                    string str,
                                    int fontset, int color,
                                    int inmethod, int inspeed,
                                    int outmethod, int outspeed,
                                    int stopmethod, int stopspeed, int stoptime);

        /// <summary>
        /// num is UInt16 here, unlike the int num of the other Add imports; Do_AddVoiceTTS232 fixes
        /// the last four arguments.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "AddVoiceEx")]
        private static extern int AddVoiceEx(UInt16 num, string str, int interval, int times, int speaker, int volumn, int speed, int tone, int ttstype, int ttsaddr, int ttsport, string ttshost);

        // *******************************************************************
        // * * * * * * 用户自定义图层生成函数 * * * * * * * * * * * * * * * * 
        // *******************************************************************
        [DllImport("LEDSender2010.dll", EntryPoint = "UserCanvas_Lock")]
        private static extern void UserCanvas_Lock(int num);
        /// <summary>
        /// Lock and Unlock take only the canvas number and return nothing, so their outcome cannot
        /// be checked by the caller.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "UserCanvas_Unlock")]
        private static extern void UserCanvas_Unlock(int num);
        /// <summary>
        /// Sets up canvas num with a width and height; the FillRect and Draw calls then paint on
        /// that same num, and AddUserCanvas places it like any other area object.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "UserCanvas_Init")]
        private static extern int UserCanvas_Init(int num, int width, int height);

        // UserCanvas_Draw_xxx 这一组函数可调用多次，类似对画布画图
        [DllImport("LEDSender2010.dll", EntryPoint = "UserCanvas_FillRect")]
        private static extern int UserCanvas_FillRect(int num, int color);
        [DllImport("LEDSender2010.dll", EntryPoint = "UserCanvas_Draw_Line")]
        private static extern int UserCanvas_Draw_Line(int num, int x1, int y1, int x2, int y2, int linewidth, int color);
        /// <summary>
        /// Rectangle and Ellipse are given by two corners (x1, y1) and (x2, y2) with an outline
        /// color and a fillcolor; Draw_Line takes the same corner pair but has no fill.
        /// </summary>
        [DllImport("LEDSender2010.dll", EntryPoint = "UserCanvas_Draw_Rectangle")]
        private static extern int UserCanvas_Draw_Rectangle(int num, int x1, int y1, int x2, int y2, int linewidth, int color, int fillcolor);
        [DllImport("LEDSender2010.dll", EntryPoint = "UserCanvas_Draw_Ellipse")]
        private static extern int UserCanvas_Draw_Ellipse(int num, int x1, int y1, int x2, int y2, int linewidth, int color, int fillcolor);
        [DllImport("LEDSender2010.dll", EntryPoint = "UserCanvas_Draw_Text")]
        private static extern int UserCanvas_Draw_Text(int num, int x1, int y1, int x2, int y2, string str, string fontname, int fontsize, int fontcolor, int fontstyle, int alignment);

        // UserCanvas 这个对象用法与一般对象一样
        [DllImport("LEDSender2010.dll", EntryPoint = "AddUserCanvas")]
        private static extern int AddUserCanvas(int num, int left, int top, int width, int height, int transparent,
                                    int inmethod, int inspeed, int outmethod, int outspeed,
                                    int stopmethod, int stopspeed, int stoptime);

        // **************************
        // * * * * * * * * * * 辅助函数
        // **************************

        public void EncodeTime(ref TSystemTime time, Int32 year, Int32 month, Int32 day, Int32 hour, Int32 minute, Int32 second, Int32 milliseconds)
        {
            // time is a ref parameter, so the caller's struct is filled in place. Each part is
            // cast to UInt16 without any range check: month 13 is stored as 13, and in the default
            // unchecked context a negative value wraps, so -1 becomes 65535.
            time.wYear = (UInt16)year;
            time.wMonth = (UInt16)month;
            time.wDay = (UInt16)day;
            time.wHour = (UInt16)hour;
            time.wMinute = (UInt16)minute;
            time.wSecond = (UInt16)second;
            time.wMilliseconds = (UInt16)milliseconds;
        }

        // 屏参数的编解码辅助函数，简化代码
        public int DecodeBoardParam_Width(byte[] buffer, int start)
        {
            // Little-endian 16-bit read: buffer[start] is the low byte and buffer[start + 1] the
            // high byte, so bytes 0x40 and 0x01 give (1 << 8) + 64 = 320; an index past the end
            // throws IndexOutOfRangeException.
            return (buffer[start + 1] << 8) + buffer[start];
        }
        public int DecodeBoardParam_Height(byte[] buffer, int start)
        {
            // Same little-endian scheme two bytes further on (start + 2 low, start + 3 high), so
            // the buffer needs at least start + 4 bytes.
            return (buffer[start + 3] << 8) + buffer[start + 2];
        }
        public string DecodeBoardParam_IP(byte[] buffer, int start)
        {
            // Joins the four bytes at start + 22 to start + 25 in that order as decimal text, each
            // part 0 to 255, so the buffer must hold at least start + 26 bytes.
            return buffer[start + 22].ToString() + "."
                + buffer[start + 23].ToString() + "."
                + buffer[start + 24].ToString() + "."
                + buffer[start + 25].ToString();
        }
        public void EncodeBoardParam_Width(byte[] buffer, int value)
        {
            // Writes at fixed offsets 0 and 1, with no start parameter, so it pairs with
            // DecodeBoardParam_Width only when start is 0. The byte casts keep just the low 16
            // bits: 320 becomes 0x40, 0x01, while 70000 is stored as 4464 (70000 - 65536).
            buffer[0] = (byte)value;
            buffer[1] = (byte)(value >> 8);
        }
        public void EncodeBoardParam_Height(byte[] buffer, int value)
        {
            // Offsets 2 and 3, low byte first, matching DecodeBoardParam_Height at start 0; values
            // above 65535 lose their high bits the same way.
            buffer[2] = (byte)value;
            buffer[3] = (byte)(value >> 8);
        }
        public void EncodeBoardParam_IP(byte[] buffer, string ip)
        {
            // Split yields four parts only when the text has exactly three dots; any other count
            // leaves bytes 22 to 25 untouched and reports nothing to the caller.
            string[] results = ip.Split(new char[] { '.' });
            if (results.Length == 4)
            {
                // byte.Parse throws FormatException for a non-numeric part and OverflowException
                // for a part above 255; since the bytes are written one at a time, a bad third
                // part leaves bytes 22 and 23 already updated.
                buffer[22] = byte.Parse(results[0]);
                buffer[23] = byte.Parse(results[1]);
                buffer[24] = byte.Parse(results[2]);
                buffer[25] = byte.Parse(results[3]);
            }
        }

        // **************************
        // * * * * * 中间层包装函数 * *
        // **************************

        public void Do_LED_DisableTextShadow()
        {
            LED_DisableTextShadow();
        }
        public int Do_LED_Startup()
        {
            // m_startup is set before LED_Startup runs and regardless of its return value, so
            // Do_LED_Cleanup will call LED_Cleanup even after a failed startup.
            m_startup = true; return LED_Startup();
        }
        public int Do_LED_Cleanup()
        {
            // m_startup is an instance field, so a second CLEDSender that never called
            // Do_LED_Startup skips the native cleanup even if another instance started the
            // library.
            if (m_startup)
            {
                return LED_Cleanup();
            } else
            {
                // Returned without any native call when startup was never called on this instance,
                // so the caller sees 1 instead of a cleanup result.
                return 1;
            }
        }
        public int Do_LED_GetNotifyParam_BufferSize(int index)
        {
            return LED_GetNotifyParam_BufferSize(index);
        }

        /// <summary>
        /// Copies a notification's payload into data_buffer by way of a file: the native call
        /// writes to a file name and this method reads data_size bytes back. With data_size 0 or
        /// below no file is named or read and only notify_param is filled. data_buffer must hold at
        /// least data_size bytes, or Read throws ArgumentException.
        /// </summary>
        public unsafe int Do_LED_GetNotifyParam(int index, ref TNotifyParam notify_param, byte[] data_buffer, int data_size, string data_file)
        {
            // Stays null when data_size is 0 or negative, so the native call then receives a null
            // file name.
            string data_filename = null;
            if (data_size > 0)
            {
                // Without a caller-supplied path the relative name temp.dat is used, which
                // resolves against the process's current directory, so concurrent calls without
                // data_file use the same file.
                if (data_file == null) data_filename = "temp.dat"; else data_filename = data_file;
            }
            // The native side gets IntPtr.Zero for the buffer, so payload data can arrive only
            // through data_filename; rtn is kept and returned after the file handling.
            Int32 rtn = LED_GetNotifyParam(index, ref notify_param, IntPtr.Zero, data_filename);

            if (data_size > 0)
            {
                // 读取数据文件
                System.IO.FileStream file = new System.IO.FileStream(data_filename, System.IO.FileMode.Open);
                // FileMode.Open throws FileNotFoundException if the native call created no file;
                // Read fills data_buffer from index 0 with up to data_size bytes and can return
                // fewer if the file is shorter.
                file.Read(data_buffer, 0, data_size);
                file.Close();
            }

            // Deletes only the temp.dat this method chose itself; a caller-supplied data_file is
            // left in place for the caller, and File.Delete does not throw when the file is
            // already gone.
            if (data_file == null && data_filename != null)
            {
                // 删除临时数据文件
                System.IO.File.Delete(data_filename);
            }
            // rtn is the native result from before any file work, so a failed file read surfaces
            // as an exception, not as a changed return value.
            return rtn;
        }
        /// <summary>
        /// The Do_ wrappers from here on pass their arguments to the matching import and return its
        /// int result unchanged, except where a comment describes extra steps.
        /// </summary>
        public int Do_LED_ResetDisplay(ref TSenderParam param)
        {
            return LED_ResetDisplay(ref param);
        }
        public int Do_LED_GetBoardParam(ref TSenderParam param)
        {
            return LED_GetBoardParam(ref param);
        }
        /// <summary>
        /// size is passed separately from buffer, so the caller states how many bytes the native
        /// side takes; a buffer written by EncodeBoardParam_IP needs at least 26 bytes.
        /// </summary>
        public int Do_LED_SetBoardParam(ref TSenderParam param, byte[] buffer, int size)
        {
            return LED_SetBoardParam(ref param, buffer, size);
        }
        public int Do_LED_GetSnapShot(ref TSenderParam param, string filename)
        {
            return LED_GetSnapShot(ref param, filename);
        }
        public int Do_LED_GetDisplay(ref TSenderParam param, string filename)
        {
            return LED_GetDisplay(ref param, filename);
        }
        /// <summary>
        /// color_mode takes a COLOR_MODE_ value, and preview_app and filename are both passed as
        /// ANSI strings.
        /// </summary>
        public int Do_LED_Preview_File(string preview_app, int width, int height, int color_mode, string filename)
        {
            return LED_Preview_File(preview_app, width, height, color_mode, filename);
        }
        /// <summary>
        /// value takes LED_POWER_ON (1) or LED_POWER_OFF (0).
        /// </summary>
        public int Do_LED_SetPower(ref TSenderParam param, int value)
        {
            return LED_SetPower(ref param, value);
        }
        public int Do_WSVR_SetPower(ref TSenderParamEx param, int value)
        {
            return WSVR_SetPower(ref param, value);
        }
        public int Do_LED_GetPower(ref TSenderParam param)
        {
            return LED_GetPower(ref param);
        }
        public int Do_WSVR_GetPower(ref TSenderParamEx param)
        {
            return WSVR_GetPower(ref param);
        }
        public int Do_LED_SetBright(ref TSenderParam param, int value)
        {
            return LED_SetBright(ref param, value);
        }
        public int Do_WSVR_SetBright(ref TSenderParamEx param, int value)
        {
            return WSVR_SetBright(ref param, value);
        }
        public int Do_LED_GetBright(ref TSenderParam param)
        {
            return LED_GetBright(ref param);
        }
        public int Do_WSVR_GetBright(ref TSenderParamEx param)
        {
            return WSVR_GetBright(ref param);
        }
        public int Do_LED_AdjustTime(ref TSenderParam param)
        {
            return LED_AdjustTime(ref param);
        }
        public int Do_WSVR_AdjustTime(ref TSenderParamEx param)
        {
            return WSVR_AdjustTime(ref param);
        }
        /// <summary>
        /// Unlike Do_LED_AdjustTime, this passes an explicit TSystemTime by reference, which
        /// EncodeTime can fill first; this class has no WSVR_ counterpart for it.
        /// </summary>
        public int Do_LED_AdjustTimeEx(ref TSenderParam param, ref TSystemTime time)
        {
            return LED_AdjustTimeEx(ref param, ref time);
        }
        public int Do_LED_SendToScreen(ref TSenderParam param, int index)
        {
            return LED_SendToScreen(ref param, index);
        }
        public int Do_WSVR_SendToScreen(ref TSenderParamEx param, int index)
        {
            return WSVR_SendToScreen(ref param, index);
        }
        /// <summary>
        /// The marshaler converts str with the system ANSI code page, so the bytes sent depend on
        /// the machine's locale settings.
        /// </summary>
        public int Do_LED_SetFontsetImport(ref TSenderParam param, int index, string str)
        {
            return LED_SetFontsetImport(ref param, index, str);
        }

        /// <summary>
        /// Encodes str with the GB2312 code page before the call, so the bytes are GB2312 whatever
        /// the machine's code page; characters GB2312 cannot represent are replaced by the
        /// encoding's fallback character, and Encoding.GetEncoding throws if the runtime does not
        /// provide that code page.
        /// </summary>
        public int Do_LED_SetFontsetImport_utf8(ref TSenderParam param, int index, string str)
        {
            byte[] temp = Encoding.GetEncoding("gb2312").GetBytes(str);
            return LED_SetFontsetImport(ref param, index, temp);
        }

        /// <summary>
        /// Start and stop forward to the native service calls; Do_LED_StopService returns nothing,
        /// so only the start result can be checked.
        /// </summary>
        public int Do_LED_StartService(int localport)
        {
            return LED_StartService(localport);
        }
        public void Do_LED_StopService()
        {
            LED_StopService();
        }
        /// <summary>
        /// list is handed through as a raw pointer, so its allocation and lifetime stay with the
        /// caller.
        /// </summary>
        public int Do_LED_GetHeartbeatList(IntPtr list, string filename)
        {
            return LED_GetHeartbeatList(list, filename);
        }

        /// <summary>
        /// RootType takes a ROOT_ code, ColorMode a COLOR_MODE_ code, and survive either
        /// SURVIVE_ALWAYS (-1) or another int.
        /// </summary>
        public int Do_MakeRoot(int RootType, int ColorMode, int survive)
        {
            return MakeRoot(RootType, ColorMode, survive);
        }

        /// <summary>
        /// The Make wrappers keep the import's parameter order one to one, so each argument
        /// position here matches the native order.
        /// </summary>
        public int Do_MakeChapter(int RootType, int ActionMode, 
                                  int ChapterIndex, int ColorMode,
                                  UInt32 time, UInt16 wait)
        {
            return MakeChapter(RootType, ActionMode, ChapterIndex, ColorMode, time, wait);
        }

        public int Do_MakeRegion(int RootType, int ActionMode, 
                                  int ChapterIndex, int RegionIndex,
                                  int ColorMode,
                                  int left, int top, int width, int height,
                                  int border)
        {
            return MakeRegion(RootType, ActionMode, ChapterIndex, RegionIndex, ColorMode, left, top, width, height, border);
        }

        public int Do_MakeLeaf(int RootType, int ActionMode, 
                                  int ChapterIndex, int RegionIndex, int LeafIndex, 
                                  int ColorMode,
                                  UInt32 time, UInt16 wait)
        {
            return MakeLeaf(RootType, ActionMode,
                                ChapterIndex, RegionIndex, LeafIndex, ColorMode,
                                    time, wait);
        }
        public int Do_MakeObject(int RootType, int ActionMode, 
                                  int ChapterIndex, int RegionIndex, int LeafIndex, int ObjectIndex,
                                  int ColorMode)
        {
            return MakeObject(RootType, ActionMode,
                                ChapterIndex, RegionIndex, LeafIndex, ObjectIndex,
                                ColorMode);
        }

        public int Do_AddChapter(int num, UInt32 time, UInt16 wait)
        {
            return AddChapter(num, time, wait);
        }
        /// <summary>
        /// week takes a SCHEDULE_WEEK_ mask, for example 1 | 64 = 65 for the weekend only; fromtime
        /// and totime are forwarded as ANSI strings.
        /// </summary>
        public int Do_AddChapterEx(int num, UInt32 time, UInt16 wait,
                                 int priority, int kind, int week,
                                        string fromtime, string totime)
        {
            return AddChapterEx(num, time, wait, priority, kind, week,
                                    fromtime, totime);
        }
        public int Do_AddRegion(int num, int left, int top, int width, int height, int border)
        {
            return AddRegion(num, left, top, width, height, border);
        }
        public int Do_AddLeaf(int num, UInt32 time, UInt16 wait)
        {
            return AddLeaf(num, time, wait);
        }
        /// <summary>
        /// The four offsets and the format string are forwarded unchanged; format is marshaled as
        /// ANSI like fontname.
        /// </summary>
        public int Do_AddDateTime(int num,
                                  int left, int top, int width, int height, int transparent,
                                  string fontname, int fontsize, int fontcolor, int fontstyle, 
                                  int year_offset, int month_offset, int day_offset, int sec_offset,
                                  string format)
        {
            return AddDateTime(num, left, top, width, height, transparent, fontname, fontsize, fontcolor, fontstyle,
                                    year_offset, month_offset, day_offset, sec_offset,
                                    format);
        }

        public int Do_AddClock(int num,
                                    int left, int top, int width, int height, int transparent, int border, 
                                    int offset,
                                    UInt32 bkcolor, UInt32 bordercolor, UInt32 borderwidth, int bordershape,
                                    string fontname, int fontsize, int fontcolor, int fontstyle, 
                                    int dotradius,
                                    int adotwidth, UInt32 adotcolor,
                                    int bdotwidth, UInt32 bdotcolor,
                                    int cdotvisible, int cdotwidth, int cdotcolor,
                                    int hourwidth, UInt32 hourcolor,
                                    int minutewidth, UInt32 minutecolor,
                                    int secondwidth, UInt32 secondcolor)
        {
            return AddClock(num,
                            left, top, width, height, transparent,
                            offset,
                            bkcolor, bordercolor, borderwidth, bordershape,
                            fontname, fontsize, fontcolor, fontstyle, dotradius,
                            adotwidth, adotcolor,
                            bdotwidth, bdotcolor,
                            cdotvisible, cdotwidth, cdotcolor,
                            hourwidth, hourcolor,
                            minutewidth, minutecolor,
                            secondwidth, secondcolor);
        }
        /// <summary>
        /// basetime is passed by reference straight through; fill it first, for example with
        /// EncodeTime, then pick type from CT_ and format from CF_, so a countdown shown in whole
        /// days uses CT_COUNTDOWN with CF_DAY.
        /// </summary>
        public int Do_AddCounter(int num,
                                    int left, int top, int width, int height, int transparent,
                                    int bkcolor,
                                    string fontname, int fontsize, int fontcolor, int fontstyle,
                                    int type, int format, ref TSystemTime basetime)
        {
            return AddCounter(num, left, top, width, height, transparent, bkcolor, 
                                    fontname, fontsize, fontcolor, fontstyle, 
                                        type, format, ref basetime);
        }

        public int Do_AddWindows(int num, int left, int top, int width, int height, int transparent, int border)
        {
            return AddWindows(num, left, top, width, height, transparent, border);
        }
        /// <summary>
        /// dc is a UInt32, forwarded as is together with the source width and height and the
        /// alignment.
        /// </summary>
        public int Do_AddChildWindow(int num, UInt32 dc, int width, int height,
                                          int alignment,
                                          int inmethod, int inspeed,
                                          int outmethod, int outspeed,
                                          int stopmethod, int stopspeed, int stoptime)
        {
            return AddChildWindow(num, dc, width, height, alignment,
                                   inmethod, inspeed, outmethod, outspeed,
                                   stopmethod, stopspeed, stoptime);
        }

        public int Do_AddChildPicture(int num, string filename,
                                          int alignment,
                                          int inmethod, int inspeed,
                                          int outmethod, int outspeed,
                                          int stopmethod, int stopspeed, int stoptime)
        {
            return AddChildPicture(num, filename, alignment,
                                   inmethod, inspeed,
                                   outmethod, outspeed,
                                   stopmethod, stopspeed, stoptime);
        }
        public int Do_AddChildText(int num, string str,
                                        string fontname, int fontsize, int fontcolor, int fontstyle,
                                        int wordwrap, int alignment,
                                        int inmethod, int inspeed,
                                        int outmethod, int outspeed,
                                        int stopmethod, int stopspeed, int stoptime)
        {
            return AddChildText(num, str,
                                    fontname, fontsize, fontcolor, fontstyle,
                                    wordwrap, alignment,
                                    inmethod, inspeed, outmethod, outspeed, stopmethod, stopspeed, stoptime);
        }

        /// <summary>
        /// Creates the multi-line character window that Do_AddChildString entries fill, per the
        /// section heading of the imports.
        /// </summary>
        public int Do_AddStrings(int num, int left, int top, int width, int height, int transparent, int border)
        {
            return AddStrings(num, left, top, width, height, transparent, border);
        }

        /// <summary>
        /// str is marshaled as ANSI, and fontset selects FONT_SET_16 or FONT_SET_24 instead of a
        /// named font.
        /// </summary>
        public int Do_AddChildString(int num, string str,
                                          int fontset, int color,
                                          int inmethod, int inspeed,
                                          int outmethod, int outspeed,
                                          int stopmethod, int stopspeed, int stoptime)
        {
            return AddChildString(num, str, fontset, color,
                                   inmethod, inspeed, outmethod, outspeed,
                                   stopmethod, stopspeed, stoptime);
        }

        /// <summary>
        /// src_width and src_height describe the source separately from the target width and
        /// height, and dc_window is forwarded as a UInt32.
        /// </summary>
        public int Do_AddWindow(int num,
                            int left, int top, int width, int height, int transparent,
                            UInt32 dc_window, int src_width, int src_height,
                            int inmethod, int inspeed,
                            int outmethod, int outspeed,
                            int stopmethod, int stopspeed, int stoptime)
        {
            return AddWindow(num, left, top, width, height, transparent,
                                            dc_window, src_width, src_height,
                                            inmethod, inspeed,
                                            outmethod, outspeed,
                                            stopmethod, stopspeed, stoptime);
        }

        public int Do_AddPicture(int num,
                            int left, int top, int width, int height, int transparent,
                            string filename,
                            int inmethod, int inspeed,
                            int outmethod, int outspeed,
                            int stopmethod, int stopspeed, int stoptime)
        {
            return AddPicture(num, left, top, width, height, transparent,
                                                    filename,
                                                    inmethod, inspeed,
                                                    outmethod, outspeed,
                                                    stopmethod, stopspeed, stoptime);
        }

        public int Do_AddShape(int num,
                            int left, int top, int width, int height, int transparent,
                            int shape, int pencolor, int brushcolor,
                            int inmethod, int inspeed,
                            int outmethod, int outspeed,
                            int stopmethod, int stopspeed, int stoptime)
        {
            return AddShape(num, left, top, width, height, transparent,
                                                   shape, pencolor, brushcolor,
                                                   inmethod, inspeed,
                                                   outmethod, outspeed,
                                                   stopmethod, stopspeed, stoptime);
        }
        /// <summary>
        /// Has no import of its own: it calls AddShape with SHAPE_RECTANGLE and bkcolor as both pen
        /// and brush color, so outline and fill share one color across the given rectangle.
        /// </summary>
        public int Do_AddBackground(int num,
                    int left, int top, int width, int height, int transparent,
                    int bkcolor, 
                    int inmethod, int inspeed,
                    int outmethod, int outspeed,
                    int stopmethod, int stopspeed, int stoptime)
        {
            return AddShape(num, left, top, width, height, transparent,
                                                   SHAPE_RECTANGLE, bkcolor, bkcolor,
                                                   inmethod, inspeed,
                                                   outmethod, outspeed,
                                                   stopmethod, stopspeed, stoptime);
        }

        public int Do_AddText(int num,
                            int left, int top, int width, int height, int transparent,
                            string str,
                            string fontname, int fontsize, int fontcolor, int fontstyle,
                            int inmethod, int inspeed,
                            int outmethod, int outspeed,
                            int stopmethod, int stopspeed, int stoptime)
        {
            return AddText(num, left, top, width, height, transparent,
                                                  str,
                                                  fontname, fontsize, fontcolor, fontstyle,
                                                  inmethod, inspeed,
                                                  outmethod, outspeed,
                                                  stopmethod, stopspeed, stoptime);
        }

        public int Do_AddTextEx(int num,
                            int left, int top, int width, int height, int transparent,
                            string str,
                            string fontname, int fontsize, int fontcolor, int fontstyle,
                            int wordwrap, int alignment,
                            int inmethod, int inspeed,
                            int outmethod, int outspeed,
                            int stopmethod, int stopspeed, int stoptime)
        {
            return AddTextEx(num, left, top, width, height, transparent,
                                                  str,
                                                  fontname, fontsize, fontcolor, fontstyle,
                                                  wordwrap, alignment,
                                                  inmethod, inspeed,
                                                  outmethod, outspeed,
                                                  stopmethod, stopspeed, stoptime);
        }

        public int Do_AddTextEx2(int num,
                            int left, int top, int width, int height, int transparent,
                            string str,
                            string fontname, int fontsize, int fontcolor, int fontstyle,
                            int wordwrap, int halign, int valign,
                            int inmethod, int inspeed,
                            int outmethod, int outspeed,
                            int stopmethod, int stopspeed, int stoptime)
        {
            return AddTextEx2(num, left, top, width, height, transparent,
                                                  str,
                                                  fontname, fontsize, fontcolor, fontstyle,
                                                  wordwrap, halign, valign,
                                                  inmethod, inspeed,
                                                  outmethod, outspeed,
                                                  stopmethod, stopspeed, stoptime);
        }

        /// <summary>
        /// frame and framecolor come right after transparent and before str, matching the
        /// AddTextEx3 import order.
        /// </summary>
        public int Do_AddTextEx3(int num,
                    int left, int top, int width, int height, int transparent,
                    int frame, int framecolor,
                    string str,
                    string fontname, int fontsize, int fontcolor, int fontstyle,
                    int wordwrap, int halign, int valign,
                    int inmethod, int inspeed,
                    int outmethod, int outspeed,
                    int stopmethod, int stopspeed, int stoptime)
        {
            return AddTextEx3(num, left,top,width, height, transparent,
                        frame, framecolor,
                        str,
                        fontname, fontsize, fontcolor, fontstyle,
                        wordwrap, halign, valign,
                        inmethod, inspeed, outmethod, outspeed,
                        stopmethod, stopspeed, stoptime);
        }

        /// <summary>
        /// vspace and autoroll sit between wordwrap and the alignment pair in the order
        /// AddRichTextEx expects.
        /// </summary>
        public int Do_AddRichTextEx(int num,
                            int left, int top, int width, int height, int transparent,
                            string str,
                            string fontname, int fontsize, int fontcolor, int fontstyle,
                            int wordwrap, int vspace, int halign, int valign, int autoroll,
                            int inmethod, int inspeed,
                            int outmethod, int outspeed,
                            int stopmethod, int stopspeed, int stoptime)
        {
            return AddRichTextEx(num, left, top, width, height, transparent,
                                        str,
                                        fontname, fontsize, fontcolor, fontstyle,
                                        wordwrap, vspace, halign, valign, autoroll,
                                        inmethod, inspeed, outmethod, outspeed,
                                        stopmethod, stopspeed, stoptime);
        }

        /// <summary>
        /// Unlike the string-based text wrappers, the caller encodes str and fontname into bytes
        /// first, for example with Encoding.GetEncoding as Do_LED_SetFontsetImport_utf8 does.
        /// </summary>
        public int Do_AddTextW(int num,
                            int left, int top, int width, int height, int transparent,
                            byte[] str,
                            byte[] fontname, int fontsize, int fontcolor, int fontstyle,
                            int inmethod, int inspeed,
                            int outmethod, int outspeed,
                            int stopmethod, int stopspeed, int stoptime)
        {
            return AddTextW(num, left, top, width, height, transparent,
                                          str,
                                          fontname, fontsize, fontcolor, fontstyle,
                                          inmethod, inspeed, outmethod, outspeed,
                                          stopmethod, stopspeed, stoptime);
        }

        /// <summary>
        /// Same as Do_AddText but with fontset and color in place of the font name, size, color and
        /// style.
        /// </summary>
        public int Do_AddString(int num,
                            int left, int top, int width, int height, int transparent,
                            string str,
                            int fontset, int color,
                            int inmethod, int inspeed,
                            int outmethod, int outspeed,
                            int stopmethod, int stopspeed, int stoptime)
        {
            return AddString(num, left, top, width, height, transparent,
                             str, fontset, color,
                             inmethod, inspeed, outmethod, outspeed, stopmethod, stopspeed, stoptime);
        }

        /// <summary>
        /// profile and content are forwarded as two separate ANSI strings.
        /// </summary>
        public int Do_AddTable(int num,
                                     int left, int top, int width, int height, int transparent,
                                     string profile, string content,
                                     int inmethod, int inspeed,
                                     int outmethod, int outspeed,
                                     int stopmethod, int stopspeed, int stoptime)
        {
            return AddTable(num, left, top, width, height, transparent,
                                 profile, content,
                                 inmethod, inspeed, outmethod, outspeed,
                                 stopmethod, stopspeed, stoptime);
        }
        /// <summary>
        /// These lock and unlock calls return nothing, so the caller gets no result from them.
        /// </summary>
        public void Do_UserCanvas_Lock(int num)
        {
            UserCanvas_Lock(num);
        }
        public void Do_UserCanvas_Unlock(int num)
        {
            UserCanvas_Unlock(num);
        }
        /// <summary>
        /// The width and height given here size canvas num before any Do_UserCanvas_FillRect or
        /// Draw call paints on it.
        /// </summary>
        public int Do_UserCanvas_Init(int num, int width, int height)
        {
            return UserCanvas_Init(num, width, height);
        }

        public int Do_UserCanvas_FillRect(int num, int color)
        {
            return UserCanvas_FillRect(num, color);
        }
        public int Do_UserCanvas_Draw_Line(int num, int x1, int y1, int x2, int y2, int linewidth, int color)
        {
            return UserCanvas_Draw_Line(num, x1, y1, x2, y2, linewidth, color);
        }
        public int Do_UserCanvas_Draw_Rectangle(int num, int x1, int y1, int x2, int y2, int linewidth, int color, int fillcolor)
        {
            return UserCanvas_Draw_Rectangle(num, x1, y1, x2, y2, linewidth, color, fillcolor);
        }
        public int Do_UserCanvas_Draw_Ellipse(int num, int x1, int y1, int x2, int y2, int linewidth, int color, int fillcolor)
        {
            return UserCanvas_Draw_Ellipse(num, x1, y1, x2, y2, linewidth, color, fillcolor);
        }
        public int Do_UserCanvas_Draw_Text(int num, int x1, int y1, int x2, int y2, string str, string fontname, int fontsize, int fontcolor, int fontstyle, int alignment)
        {
            return UserCanvas_Draw_Text(num, x1, y1, x2, y2, str, fontname, fontsize, fontcolor, fontstyle, alignment);
        }

        /// <summary>
        /// Places canvas num at the given rectangle with the same in, out and stop settings as
        /// other area objects.
        /// </summary>
        public int Do_AddUserCanvas(int num, int left, int top, int width, int height, int transparent, 
                                    int inmethod, int inspeed, int outmethod, int outspeed,
                                    int stopmethod, int stopspeed, int stoptime)
        {
            return AddUserCanvas(num, left, top, width, height, transparent,
                                    inmethod, inspeed, outmethod, outspeed,
                                    stopmethod, stopspeed, stoptime);
        }
        /// <summary>
        /// Fixes the last four AddVoiceEx arguments: ttstype is 3, ttsaddr and ttsport are 0 and
        /// ttshost is an empty string, so a caller cannot choose other speech settings through this
        /// wrapper.
        /// </summary>
        public int Do_AddVoiceTTS232(UInt16 num, string str, int interval, int times, int speaker, int volumn, int speed, int tone)
        {
            return AddVoiceEx(num, str, interval, times, speaker, volumn, speed, tone, 3, 0,0,"");
        }
    }
}
