/*
 * Holds one process-wide instance of each configuration node object in public static fields, so
 * any code can read a setting directly. Each field is built with its parameterless constructor
 * when the class is first used, and nothing here fills in the values. The fields are not readonly,
 * so any of them can be replaced. Code that cached the old instance would keep reading it.
 */
using AcsSystem.APConfigHandle.BaseHandle;

namespace AcsSystem
{
    /// <summary>
    /// 全局配置（Ap.config 各节点）
    /// </summary>
    public static class GlobalAPConfig
    {
        /// <summary>
        /// Each field references a single shared object, so changing one node's properties is seen
        /// at once by every reader of that field.
        /// </summary>
        public static ACSBaseConfigNode ACSBaseConfig = new ACSBaseConfigNode();
        public static AutomaticKQCalculationNode AutomaticKQCalculation = new AutomaticKQCalculationNode();
        public static BackupDBNode BackupDB = new BackupDBNode();
        public static BaiduAiNode BaiduAi = new BaiduAiNode();
        public static BaseControllerNode BaseController = new BaseControllerNode();
        public static BaseEncodedNode BaseEncoded = new BaseEncodedNode();
        public static BaseInterfaceNode BaseInterface = new BaseInterfaceNode();
        public static CardEventAccessNode CardEventAccess = new CardEventAccessNode();
        public static CardNoFormatNode CardNoFormat = new CardNoFormatNode();
        public static CardTimesNowClearNode CardTimesNowClear = new CardTimesNowClearNode();
        public static ChinaCardNode ChinaCard = new ChinaCardNode();
        public static CloseOutTimeNode CloseOutTime = new CloseOutTimeNode();
        public static CustomerInfoNode CustomerInfo = new CustomerInfoNode();
        public static CustomizedAcsVerification1Node CustomizedAcsVerification1 = new CustomizedAcsVerification1Node();
        public static CustomizedUiNode CustomizedUi = new CustomizedUiNode();
        public static DebugNode Debug = new DebugNode();
        public static DefaultOpenTimeNode DefaultOpenTime = new DefaultOpenTimeNode();
        public static DoorSwitchNode DoorSwitch = new DoorSwitchNode();
        public static DropDetectionNode DropDetection = new DropDetectionNode();
        public static EmailNode Email = new EmailNode();
        public static EmpIdentityDataHandleNode EmpIdentityDataHandle = new EmpIdentityDataHandleNode();
        public static EmpInfoHideNode EmpInfoHide = new EmpInfoHideNode();
        public static FingerprintNode Fingerprint = new FingerprintNode();
        public static HomeLoadNode HomeLoad = new HomeLoadNode();
        public static HttpNode Http = new HttpNode();
        public static HttpAcsFilterNode HttpAcsFilter = new HttpAcsFilterNode();
        public static HttpCardCustomizedNode HttpCardCustomized = new HttpCardCustomizedNode();
        public static IsESDNode IsESD = new IsESDNode();
        public static IsOpenCacheEmpUpdateNode IsOpenCacheEmpUpdate = new IsOpenCacheEmpUpdateNode();
        public static LEDNode LED = new LEDNode();
        public static LanNode Lan = new LanNode();
        public static LoginNode Login = new LoginNode();
        public static NotShowBadEventNode NotShowBadEvent = new NotShowBadEventNode();
        public static OpenBindFaceNode OpenBindFace = new OpenBindFaceNode();
        public static PXNode PX = new PXNode();
        public static PhotoSourceNode PhotoSource = new PhotoSourceNode();
        public static ServerNode Server = new ServerNode();
        public static StayTimeNode StayTime = new StayTimeNode();
        public static TcpAesNode TcpAes = new TcpAesNode();
        public static TemperatureNode Temperature = new TemperatureNode();
        public static TitleNode Title = new TitleNode();
        public static UINode UI = new UINode();
        public static UIMessageNode UIMessage = new UIMessageNode();
        public static UploadNode Upload = new UploadNode();
        public static UploadDeviceStatusNode UploadDeviceStatus = new UploadDeviceStatusNode();
        public static VedioSnapNode VedioSnap = new VedioSnapNode();
        public static ViewNode View = new ViewNode();
        public static VisitorConfigNode VisitorConfig = new VisitorConfigNode();
        public static VoiceNode Voice = new VoiceNode();
        public static WXNode WX = new WXNode();
        public static WebSocketNode WebSocket = new WebSocketNode();
        public static WvNode Wv = new WvNode();
        /// <summary>
        /// The last two fields use types without the Node suffix but are created the same way.
        /// </summary>
        public static GScustomer gsCustomer = new GScustomer();
        public static LimitWebUserTime limitWebUserTime = new LimitWebUserTime();
    }
}
