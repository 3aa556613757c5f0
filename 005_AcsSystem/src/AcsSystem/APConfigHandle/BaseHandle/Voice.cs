/*
 * Groups fifteen configuration nodes that all follow one pattern. Each constructor sets NodeName,
 * seeds defaultNodeData with string values and calls LoadData last. Each LoadData override
 * replaces the DataModel field, first filled by its initializer, with the object Hashtable2Object
 * returns for that node's model type. Moving the LoadData call earlier would build the model
 * before the node is named and seeded, so new nodes here should keep the same order.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class WXNode : APConfigBase
    {
        public MWX DataModel = new MWX();
        public WXNode()
        {
            NodeName = "WX";
            defaultNodeData["IsOpenPassword"] = "false";
            // WXNode and PXNode each seed a px key, "50" here and "20" there, each under its own
            // node name.
            defaultNodeData["px"] = "50";

            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MWX>();
        }

    }

    public class UINode : APConfigBase
    {
        public MUI DataModel = new MUI();
        public UINode()
        {
            NodeName = "UI";
            // MonitoringObjects starts at "1", while times stays empty and TimingReload is "0"
            // until configured.
            defaultNodeData["MonitoringObjects"] = "1";
            defaultNodeData["times"] = "";
            defaultNodeData["TimingReload"] = "0";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MUI>();
        }

    }



    public class VisitorCardNumNode : APConfigBase
    {
        /// <summary>
        /// Its num default "2" equals VisitorConfigNode's Cardnum default, but the two are separate
        /// keys on separate nodes.
        /// </summary>
        public MVisitorCardNum DataModel = new MVisitorCardNum();
        public VisitorCardNumNode()
        {
            NodeName = "VisitorCardNum";
            defaultNodeData["num"] = "2";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MVisitorCardNum>();
        }

    }

    public class LanNode : APConfigBase
    {
        public MLan DataModel = new MLan();
        public LanNode()
        {
            NodeName = "Lan";
            // The key has the same name as the node, as in IsDevelopNode and IsESDNode; the
            // default language tag is zh-CN.
            defaultNodeData["Lan"] = "zh-CN";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MLan>();
        }

    }


    public class DropDetectionNode : APConfigBase
    {
        public MDropDetection DataModel = new MDropDetection();
        public DropDetectionNode()
        {
            NodeName = "DropDetection";
            // Detection is off by default (isOpen "0"), and time is seeded as "1".
            defaultNodeData["isOpen"] = "0";
            defaultNodeData["time"] = "1";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MDropDetection>();
        }

    }



    public class IsDevelopNode : APConfigBase
    {
        public MIsDevelop DataModel = new MIsDevelop();
        public IsDevelopNode()
        {
            NodeName = "IsDevelop";
            // The flag is seeded as the text "false" rather than as a bool value.
            defaultNodeData["IsDevelop"] = "false";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MIsDevelop>();
        }
    }

    public class ServerNode : APConfigBase
    {
        public MServer DataModel = new MServer();
        public ServerNode()
        {
            NodeName = "Server";
            // MServer has exactly two properties, Port declared as int and Server as string, while
            // both defaults here are strings.
            defaultNodeData["Port"] = "8001";
            defaultNodeData["Server"] = "192.168.1.1";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MServer>();
        }
    }

    public class OpenBindFaceNode : APConfigBase
    {
        public MOpenBindFace DataModel = new MOpenBindFace();
        public OpenBindFaceNode()
        {
            NodeName = "OpenBindFace";
            defaultNodeData["isBindFace"] = "0";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MOpenBindFace>();
        }
    }

    public class PXNode : APConfigBase
    {
        public MPX DataModel = new MPX();
        public PXNode()
        {
            NodeName = "PX";
            defaultNodeData["px"] = "20";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MPX>();
        }

    }

    public class PasslenthNode : APConfigBase
    {
        public MPasslenth DataModel = new MPasslenth();
        public PasslenthNode()
        {
            NodeName = "Passlenth";
            defaultNodeData["length"] = "0";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MPasslenth>();
        }

    }

    public class IsESDNode : APConfigBase
    {
        public MIsESD DataModel = new MIsESD();
        public IsESDNode()
        {
            NodeName = "IsESD";
            // A verbatim string keeps the backslash in this Windows path literal.
            defaultNodeData["DownloadPath"] = @"D:\ESDSendExcel";
            // DownloadTime is seeded as text in yyyy-MM-dd HH:mm:ss form, and the switches that
            // follow all start at "0".
            defaultNodeData["DownloadTime"] = "2021-01-01 00:00:00";
            defaultNodeData["IsDownload"] = "0";
            defaultNodeData["IsESD"] = "0";
            defaultNodeData["TimeOffset"] = "0";
            defaultNodeData["Is_zh_TC"] = "0";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MIsESD>();
        }

    }

    public class LEDNode : APConfigBase
    {
        public MLED DataModel = new MLED();
        public LEDNode()
        {
            NodeName = "LED";
            defaultNodeData["LedType"] = "2";
            defaultNodeData["TaskAllTime"] = "20000";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MLED>();
        }

    }

    public class VoiceNode : APConfigBase
    {
        public MVoice DataModel = new MVoice();
        public VoiceNode()
        {
            NodeName = "Voice";
            defaultNodeData["IsEmpName"] = "1";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MVoice>();
        }

    }
    public class OpenDoorNode : APConfigBase
    {
        public MOpenDoor DataModel = new MOpenDoor();
        public OpenDoorNode()
        {
            NodeName = "OpenDoor";
            defaultNodeData["times"] = "1";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MOpenDoor>();
        }

    }


    /// <summary>
    /// Mirrors several ChinaCardNode settings under other key names. CardTimesDefault matches
    /// ChinaTimesDefault at "9999999", but CardTimesInOut defaults to "3" where ChinaTimesInOut
    /// defaults to "1".
    /// </summary>
    public class HttpNode : APConfigBase
    {
        public MHttp DataModel = new MHttp();
        public HttpNode()
        {
            NodeName = "Http";
            defaultNodeData["CardTimesDefault"] = "9999999";
            defaultNodeData["HttpChinaCollect"] = "88888888";
            // UseCardTimes and HttpAutoAddChinaCard are bool properties on MHttp, yet both
            // defaults are the text "true". CardTimesDefault, CardTimesInOut and CardTimesReset
            // are ints on MHttp but are seeded as strings.
            defaultNodeData["UseCardTimes"] = "true";
            defaultNodeData["HttpAutoAddChinaCard"] = "true";
            defaultNodeData["CardTimesInOut"] = "3";
            defaultNodeData["CardTimesReset"] = "0";
            LoadData();
        }
        protected override void LoadData()
        {
            // Each of MHttp's six properties has the same name as one of the six keys seeded
            // above.
            DataModel = Hashtable2Object<MHttp>();
        }

    }
}
