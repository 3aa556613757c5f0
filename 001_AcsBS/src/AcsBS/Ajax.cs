/*
 * Serves Ajax calls for door and area control. Page_Load reads the "method" request field, finds
 * the public method of that name on this page by reflection and invokes it with no arguments. Each
 * handler reads its own request fields, passes them to a DaACSServer instance and writes the
 * returned string as the whole response, after clearing it. A failed invocation becomes a
 * hashtable with error -1, message and stack trace, encoded by APExternal.Encode. This includes a
 * name that matches no public method.
 */
using AcsBS;
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Web;
using System.Web.UI;

public class data_AcsDo : Page
{
    public string LoginUserID;
    /// <summary>
    /// Created on the first Page_Load. A page instance serves one request, so each request gets its
    /// own DaACSServer.
    /// </summary>
    private DaACSServer ACSServer;

    protected void Page_Load(object sender, EventArgs e)
    {
        if (ACSServer == null)
            ACSServer = new DaACSServer();

        string method = Request["method"];
        Type type = this.GetType();
        // GetMethod matches public members by exact, case-sensitive name. An unmatched name leaves
        // info null, so the Invoke below throws and the client gets the error reply.
        MethodInfo info = type.GetMethod(method);
        try
        {
            // Set before the handler runs because the area handlers pass LoginUserID on to
            // DaACSServer. Every such call gets this fixed value.
            LoginUserID = "1";
            if (BeforeInvoke(method))
                info.Invoke(this, null);
        }
        catch (Exception ex)
        {
            Hashtable result = new Hashtable();
            result["error"] = -1;
            result["message"] = ex.Message;
            result["stackTrace"] = ex.StackTrace;
            // Exceptions thrown inside the handler arrive wrapped in TargetInvocationException.
            // The message and stack trace therefore describe the wrapper, and the inner exception
            // is not written.
            var str = APExternal.Encode(result);
            // Clear discards anything the handler had already buffered, so the error JSON is the
            // only output.
            Response.Clear();
            Response.Write(str);

        }
        finally
        {
            // Runs after both success and failure.
            AfterInvoke(method);
        }
    }

    /// <summary>
    /// Gate checked before each invocation. It always returns true, so every resolved method runs.
    /// </summary>
    protected bool BeforeInvoke(string methodName)
    {
        bool passed = true;
        return passed;
    }

    protected void AfterInvoke(string methodName)
    {
    }

    /// <summary>
    /// Applies the "lang" cookie to the current thread. CreateSpecificCulture turns a neutral name
    /// such as "zh" into a specific culture for number and date formatting, while the UI culture
    /// takes the name as given. Without the cookie the thread cultures stay unchanged. A name the
    /// culture classes do not know makes them throw.
    /// </summary>
    protected void InitializeCulture()
    {
        HttpCookie cookie = new HttpCookie("lang");

        string currlan = "";
        if (Request.Cookies["lang"] != null)
        {
            cookie = Request.Cookies["lang"];

            currlan = cookie.Value;

            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(cookie.Value);
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(cookie.Value);

        }
        base.InitializeCulture();
    }

    public void OpenDoor()
    {
        // The fields are passed as raw strings, and a missing field arrives as null.
        string result = ACSServer.OpenDoor(Request["Serial"], Request["ControlID"], Request["DoorAddress"]);
        Response.Clear();
        Response.Write(result);
    }

    public void OpenDoorLong()
    {
        string result = ACSServer.OpenDoorLong(Request["Serial"], Request["ControlID"], Request["DoorAddress"]);
        Response.Clear();
        Response.Write(result);
    }

    public void SetAreaFire()
    {
        String str = ACSServer.SetAreaFire(Request["data"], Request["AreaSel"], LoginUserID);
        Response.Clear();
        Response.Write(str);
    }
    /// <summary>
    /// 外部接口
    /// </summary>
    public void SetAreaAlarm()
    {
        String str = ACSServer.SetAreaAlarm(Request["data"], Request["AreaSel"], LoginUserID);
        Response.Clear();
        Response.Write(str);
    }
    public void SetAreaLong()
    {
        String str = ACSServer.SetAreaLong(Request["AreaSel"], LoginUserID);
        Response.Clear();
        Response.Write("");
    }

    public void SetAreaLock()
    {
        String str = ACSServer.SetAreaLock(Request["data"], Request["AreaSel"], LoginUserID);
        Response.Clear();
        Response.Write(str);
    }
    public void SetAreaDoor()
    {
        String str = ACSServer.SetAreaDoor(Request["data"], Request["AreaSel"], LoginUserID);
        Response.Clear();
        Response.Write(str);
    }

    public void SetFire()
    {
        String str = ACSServer.SetFire(Request["Serial"], Request["ControlID"], Request["data"]);
        Response.Clear();
        Response.Write(str);
    }

    public void SetAlarm()
    {
        string result = ACSServer.SetAlarm(Request["Serial"], Request["ControlID"], Request["data"]);
        Response.Clear();
        Response.Write(result);
    }

    public void CloseDoor()
    {
        string result = ACSServer.CloseDoor(Request["Serial"], Request["ControlID"], Request["DoorAddress"]);
        Response.Clear();
        Response.Write(result);
    }

    public void LockDoor()
    {
        // LockDoor and UnlockDoor differ only in this flag: true here, false in UnlockDoor.
        string result = ACSServer.LockORUnlock(Request["Serial"], Request["ControlID"], Request["DoorAddress"], true);
        Response.Clear();
        Response.Write(result);
    }

    public void UnlockDoor()
    {
        string result = ACSServer.LockORUnlock(Request["Serial"], Request["ControlID"], Request["DoorAddress"], false);
        Response.Clear();
        Response.Write(result);
    }

    public void Reset()
    {
        string result = ACSServer.ReSet(Request["Serial"]);
        Response.Clear();
        Response.Write(result);
    }

    public void Restart()
    {
        string result = ACSServer.Restart(Request["Serial"]);
        Response.Clear();
        Response.Write(result);
    }

    public void SendPara()
    {

        // Writes nothing to the response, unlike the handlers above. DownloadCards and
        // SendEmpCards behave the same way.
        ACSServer.SendPara(Request["Serial"]);
    }

    public void DownloadCards()
    {
         ACSServer.DownloadCard(Request["Serial"]);
    }

    private void SentEmpAcsData(string ControlID, string Serial, ArrayList table)
    {

    }

    public void SendEmpCards()
    {
        ACSServer.SendEmpCards(Request["Emplist"], Request["Controllist"]);
    }
    /// <summary>
    /// Decodes the "data" field into a Hashtable and returns its values without the keys. The order
    /// follows Hashtable enumeration, not the order in the JSON.
    /// </summary>
    private ArrayList GetArrycontrol()
    {



        Hashtable ht = APExternal.ToHashtable(Request["data"]);
        ArrayList result = new ArrayList();
        foreach (DictionaryEntry item in ht)
        {
            result.Add(item.Value);
        }
        return result;
    }




    public void GetAllStatus()
    {
    }

    public void GetEvent()
    {
    }
}
