/*
 * Receives recognition pushes from several kinds of face terminal. Each action reads the raw body
 * and passes it with a fixed tag to GetDataHandle, which logs it and queues it on
 * FaceCallBackHandle. The action then replies in the text format that device kind expects. Some
 * actions first require WebServer.FaceCallBack.Dog.GetDogVerification to be true and otherwise
 * reply without queuing anything. Replies go through GetHttpResponseMessage, which defaults to GBK
 * in this class.
 */
using System.Collections;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Http;
using UploadEvent;
using WebServer.FaceCallBack;

namespace AcsBS.Controllers
{
    public class AcsFaceDataApiController : ApiController
    {
        [HttpPost]
        public HttpResponseMessage GardaBexFaceApi()
        {
            //获取请求的数据
            byte[] arrRequest = Request.Content.ReadAsByteArrayAsync().Result;
            string requestJSON = Encoding.GetEncoding("UTF-8").GetString(arrRequest);
            //处理数据然后和返回data
            string data = GardaBexFace.DataHandle(requestJSON);
            // Unlike the other actions, this one hands the body to GardaBexFace.DataHandle and
            // returns its result directly instead of queuing it. It has no catch, so a failure
            // here is left to Web API's own error handling.
            return GetHttpResponseMessage(data, "GBK");
        }


        /// <summary>
        /// 获取数据
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public HttpResponseMessage GetData()
        {
            // When the dog check fails, the body is never read or queued and the device gets a
            // result 0 reply.
            if ( WebServer.FaceCallBack.Dog.GetDogVerification() != true)
            {
                return GetHttpResponseMessage("{ \"result\":0,\"success\":false}", "GBK");//无效数据，过滤掉
            }
            else
            {
                // The reply from GetDataHandle is discarded; once the dog check passes, the device
                // always gets the fixed text below.
                GetDataHandle("Mfd", "GBK");//{ "result":1,"success":true}里面空格SD设备需要剔除
                return GetHttpResponseMessage("{ \"result\":1,\"success\":true}", "GBK");//{ "result":1,"success":true}里面空格SD设备需要剔除
            }
        }

        [HttpPost]
        public HttpResponseMessage GetDataYF()
        {          
            if (WebServer.FaceCallBack.Dog.GetDogVerification() == true)
            {
                // Here GetDataHandle's own reply (result 1, success true, encoded as GBK) is
                // returned. When the dog check fails, the body is ignored and an empty reply is
                // sent.
                return GetDataHandle("YF", "GBK");
            }
            else return GetHttpResponseMessage("" , "GBK");
        }
        [HttpPost]
        public HttpResponseMessage upRecord()//C6识别记录推送
        {
            // The body is decoded as UTF-8 and queued without a dog check, and the reply is "succ"
            // whatever happened inside GetDataHandle.
            GetDataHandle("KF", "UTF-8");
            return GetHttpResponseMessage("succ", "GBK");
        }

        [HttpPost]
        public HttpResponseMessage newUpRecord()//J1识别记录推送
        {
            // Same handling as upRecord, but tagged KF2.
            GetDataHandle("KF2", "UTF-8");
            return GetHttpResponseMessage("succ", "GBK");
        }

        [HttpPost]
        public HttpResponseMessage GetDataLK()
        {
            if (WebServer.FaceCallBack.Dog.GetDogVerification() == true)
            {
                GetDataHandle("LK", "UTF-8");
                return GetHttpResponseMessage("{\"result\":0}", "GBK");
            }
            else return GetHttpResponseMessage("", "GBK");
        }
        [HttpPost]//设备推送识别信息
        public HttpResponseMessage GetDataHQ()
        {
            // Returns GetDataHandle's own reply, encoded in UTF-8, with no dog check.
            return GetDataHandle("HQ", "UTF-8");
        }

        [HttpPost]//KS设备推送
        public HttpResponseMessage GetDataKS()
        {
            // Queued without a dog check; the device always gets an empty body.
            GetDataHandle("KS", "UTF-8");
            return GetHttpResponseMessage("", "GBK");
        }

        [HttpPost]//注册时人脸识别接口
        public HttpResponseMessage UploadYC()
        {
            if (WebServer.FaceCallBack.Dog.GetDogVerification() == true)
            {
                // Queued only after the dog check passes; the fixed message is the acknowledgement
                // this device expects.
                GetDataHandle("YC", "UTF-8");
                return GetHttpResponseMessage("{\"message\":\"set identify callback success\",\"result\":0}", "GBK");
            }
            else return GetHttpResponseMessage("", "GBK");
        }

        [HttpPost]
        public HttpResponseMessage GetDataHKZHG5()
        {
            GetDataHandle("HKZHG5", "UTF-8");
            return GetHttpResponseMessage("{\"code\":0}", "GBK");
        }

        /// <summary>
        /// 数据处理
        /// </summary>
        /// <param name="className">调用的类名</param>
        /// <param name="encodingName"></param>
        /// <returns></returns> 
        private HttpResponseMessage GetDataHandle(string className, string encodingName = "UTF-8")
        {
            // The body is decoded with encodingName and the reply is encoded with the same name,
            // so each caller picks one encoding for both directions; only the missing-parameter
            // message is fixed to GBK.
            try
            {
                byte[] arrRequest = Request.Content.ReadAsByteArrayAsync().Result;
                string content = Encoding.GetEncoding(encodingName).GetString(arrRequest); ;

                if (content != null)
                {
                    // The raw content is logged first, so it is kept even if the steps after it
                    // fail.
                    FaceCallBackLog.SetLog(content);
                    Hashtable ht = new Hashtable();
                    ht["result"] = 1;// --result: 1回调成功，0回调失败
                    ht["success"] = true;
                    // Start is called on every request before the task is added. className travels
                    // with the content as the tag chosen by the calling action.
                    FaceCallBackHandle.Start();//开启处理验证程序
                    FaceCallBackHandle.AddTask(content, className);
                    // The result 1 / success true reply is built without waiting on any outcome of
                    // the queued task.
                    return GetHttpResponseMessage(JSON.Encode(ht), encodingName);
                }
                else
                {
                    return GetHttpResponseMessage("-1,未提供参数","GBK");
                }
            }
            catch
            {
                // Any exception, from reading the body to queuing, yields "-1" in the caller's
                // encoding.
                return GetHttpResponseMessage("-1", encodingName);
            }
        }

        /// <summary>
        /// 返回给客户端的数据进行json封装
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        private System.Net.Http.HttpResponseMessage GetHttpResponseMessage(string json,string encodingName="GBK")
        {
            try
            {
                // The response is always 200 OK labelled application/json; on failure it is
                // retried with "-1" in the default GBK.
                System.Net.Http.HttpResponseMessage message = Request.CreateResponse(System.Net.HttpStatusCode.OK);
                message.StatusCode = System.Net.HttpStatusCode.OK;
                message.Content = new System.Net.Http.StringContent(json, Encoding.GetEncoding(encodingName), "application/json");
                return message;
            }
            catch
            {
                return GetHttpResponseMessage("-1");
            }
        }
    }
}
