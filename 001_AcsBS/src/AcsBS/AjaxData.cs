/*
 * Answers device HTTP requests. Page_Load invokes the public method named by the "method" field,
 * and each handler asks ClassHttpAcs for a reply string, using the GET or POST variant according
 * to the request type. WriteToSystem turns that string into bytes with ClassHttpAcs.GetHttpResult
 * and writes them raw. Handlers catch and log their own errors through WebSocketLog, so the JSON
 * error reply in Page_Load mainly covers a method name that cannot be invoked.
 */
using AcsBS;
using System;
using System.Collections;
using System.Reflection;
using System.Web.UI;
using WebServer;
using APExternal = AcsBS.APExternal;

public class data_AjaxAcs : Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            string method = Request["method"];
            Type type = this.GetType();
            MethodInfo info = type.GetMethod(method);
            info.Invoke(this, null);
        }
        catch (Exception ex)
        {
            Hashtable result = new Hashtable();
            result["error"] = -1;
            result["message"] = ex.Message;
            string str = APExternal.Encode(result);
            Response.Clear();
            Response.Write(str);
        }
    }

    public void SearchCardAcs()
    {

        try
        {
            DateTime ct1 = DateTime.Now;
            // A request type other than GET or POST matches neither branch and gets no reply body.
            if (Request.RequestType == "GET")
            {
                string str = ClassHttpAcs.SearchCardAcs(Request);
                WriteToSystem(str);
            }
            if (Request.RequestType == "POST")
            {
                string str = ClassHttpAcs.PostSearch(Request);
                WriteToSystem(str);
            }
            TimeSpan ts = DateTime.Now - ct1;
            var time = ts.TotalMilliseconds;
            // Forces a full garbage collection after each call.
            GC.Collect();

        }
        catch (Exception ex)
        {
            // The failure is only logged. The client receives whatever was written before it,
            // possibly nothing.
            WebSocketLog.SetLog("SearchCardAcs:"+ex.Message);
        }

    }
    public void GetStatus()
    {
        try
        {
            if (Request.RequestType == "GET")
            {
                string str = ClassHttpAcs.GetStatus(Request);
                WriteToSystem(str);
            }
            if (Request.RequestType == "POST")
            {
                string str = ClassHttpAcs.PostStatus(Request);

                WriteToSystem(str);
            }
            GC.Collect();
        }
        catch (Exception ex)
        {

            WebSocketLog.SetLog("WriteToSystem:" + ex.Message);
            // Unlike SearchCardAcs, this handler also sends the error message to the client.
            Response.Write(ex.Message);
        }
     
    }


    private void WriteToSystem(string Value)
    {
        try
        {
            // Errors from the conversion or the write are logged here and not rethrown, so the
            // calling handler never sees them.
            byte[] result = ClassHttpAcs.GetHttpResult(Value);

            Response.BinaryWrite(result);
        }
        catch (Exception ex)
        { 
            
            WebSocketLog.SetLog("WriteToSystem:" + ex.Message);
        }
    }
}
