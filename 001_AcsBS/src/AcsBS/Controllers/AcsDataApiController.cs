/*
 * Serves HTTP API endpoints for access-control devices and clients. Each action reads the raw
 * request (query values from the underlying ASP.NET request for GET, body bytes for POST) and
 * hands it to a handler such as InterfaceDataHandle or ClassHttpAcs. It then wraps the returned
 * string with GetHttpResponseMessage as a 200 response labelled application/json. Failures are not
 * reported as HTTP status codes: the actions catch exceptions and reply with the text "-1".
 * GetDogStatus keeps a GUID in a static field so that a later request can send it back encrypted
 * and be matched against it.
 */
using System;
using System.Collections;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Script.Serialization;
using UploadEvent;

namespace AcsBS.Controllers
{
    /// <summary>
    /// Web API creates a new controller instance for each request, so the static guid is the only
    /// state kept between calls.
    /// </summary>
    public class AcsDataApiController : ApiController
    {
        /// <summary>
        /// Last GUID issued by GetDogStatus, shared by all requests and instances. It is empty
        /// until the first handshake, and each new handshake overwrites it, so only the most
        /// recently issued value is matched.
        /// </summary>
        static string guid = "";
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public System.Net.Http.HttpResponseMessage GetData()
        {
            try
            {

                // IsOpen equal to 0 means the interface is switched off in the configuration; any
                // other value lets the request through.
                if (AcsSystem.GlobalAPConfig.BaseInterface.DataModel.IsOpen == 0)
                {
                    return GetHttpResponseMessage("-1,接口未开启,请在web软件中设置接口开启");
                }


                byte[] arrRequest = Request.Content.ReadAsByteArrayAsync().Result;
                // The body is decoded with the encoding set in the configuration rather than a
                // fixed one, so clients must send text in that encoding.
                string jsonRequest = AcsSystem.GlobalAPConfig.BaseEncoded.DataModel.ApiEncoded.GetString(arrRequest);
                if (jsonRequest != null)
                {
                    // InterfaceDataHandle.GetData produces the whole reply text, which is sent
                    // back in UTF-8, the default of GetHttpResponseMessage.
                    return GetHttpResponseMessage(InterfaceDataHandle.GetData(jsonRequest));
                }
                else
                {
                    return GetHttpResponseMessage("-1,未提供参数");
                }
            }
            catch (System.Exception ex)
            {
                // Any exception from reading, decoding or handling yields the bare "-1" reply.
                return GetHttpResponseMessage("-1");
            }
        }

        /// <summary>
        /// 请求门禁事件数据
        /// </summary>
        /// <param name="DeviceId">发送数据请求设备标识(设备标签上SN)设备SSID(连接设备的SSID)</param>
        /// <param name="AppId">作为数据来源 方标识(临时密码登入后获取谁作为数据来源方平台TOKEN)</param>
        /// <param name="AppSecret">作为数据来源方平台检验(临时密码登入后获取谁作为验证数据来源方平台的TOKEN)</param>
        /// <param name="DeviceMac">要控制设备标识(MAC)</param>
        /// <param name="CardNo">卡号(测试设备用的卡号)</param>
        /// <param name="DateTime">返回格式（Json/xml）</param>
        /// <returns>获取到的Json格式数据{Data:{ accessControl:门禁事件数据， commonControl: 通用事件数据，EventType:数据类型，Cameras:{无用},PNG:{无用}}</returns>
        [HttpGet]
        [HttpPost]
        public HttpResponseMessage RequestCardEvent()
        {
            // Alias that shares the card-event handling of PostCardEvent, so both routes accept
            // GET and POST alike.
            return PostCardEvent();
        }

        [HttpGet]
        [HttpPost]
        public HttpResponseMessage RequestStatus()
        {
            // Alias for GetStatus with the same GET and POST handling.
            return GetStatus();
        }


        [HttpGet]
        [HttpPost]
        public HttpResponseMessage PostCardEvent()
        {

            try
            {
                string json = "";
                // GET requests carry their parameters in the query string and POST requests in the
                // body; each branch produces the input that ClassHttpAcs expects for that form.
                if (base.Request.Method.Method == "GET")
                {
                    //Get
                    HttpContextBase context = (HttpContextBase)Request.Properties["MS_HttpContext"];
                    // The underlying ASP.NET request is taken from the MS_HttpContext property so
                    // that ClassHttpAcs can read the values from an HttpRequestBase.
                    HttpRequestBase request = context.Request;
                    json = ClassHttpAcs.GetCardEvent(request);
                }
                else if (base.Request.Method.Method == "POST")
                {
                    byte[] arrRequest = Request.Content.ReadAsByteArrayAsync().Result;
                    // POST bodies are always read as UTF-8 here, while the reply below is encoded
                    // as GBK.
                    string content = Encoding.GetEncoding("UTF-8").GetString(arrRequest);
                    
                    json = ClassHttpAcs.PostCardEvent(content);
                }

                // A successful reply is encoded as GBK, but the error reply below uses UTF-8, so
                // clients must handle both.
                return GetHttpResponseMessage(json, "GBK");
            }
            catch
            {
                return GetHttpResponseMessage("-1", "UTF-8");
            }
        }



        [HttpGet]
        [HttpPost]
        public HttpResponseMessage GetStatus()
        {
            try
            {
                Hashtable ht = new Hashtable();
                // GET collects a fixed list of fourteen named values from the request. Names the
                // client leaves out are stored as null, so ClassHttpAcs.GetStatus sees the same
                // keys on every GET.
                if (base.Request.Method.Method == "GET")
                {
                    //Get
                    HttpContextBase context = (HttpContextBase)Request.Properties["MS_HttpContext"];
                    HttpRequestBase request = context.Request;
                    ht["Data"] = request["Data"];             // 【数据标识】
                    ht["DATAS"] = request["DATAS"];           // 客户加密字符【数据标识】
                    ht["Serial"] = request["Serial"];           // 要控制设备SN <br />（标签上的sn 或者 设备控制指令或者用批量接口读卡器的sn）
                    ht["ID"] = request["ID"];                   // 数据来源标识<br />（测试设备用的统一标识）
                    ht["Key"] = request["Key"];                 // 数据来源key<br />（测试设备用的统一key）
                    ht["Now"] = request["Now"];                 // 请求门禁事件数据<br />（设备时间） 
                    ht["Status"] = request["Status"];           // 请求门禁事件数据<br />（主机状态）
                    ht["Input"] = request["Input"];             // 请求门禁事件数据<br />（输入状态）
                    ht["T1"] = request["T1"];                   // 请求门禁事件数据<br />（温度1状态）
                    ht["H1"] = request["H1"];                   // 请求门禁事件数据<br />（湿度1状态）
                    ht["T2"] = request["T2"];                   // 请求门禁事件数据<br />（温度2状态）
                    ht["H2"] = request["H2"];                   // 请求门禁事件数据<br />（湿度2状态）
                    ht["Ver"] = request["Ver"];                 // 请求门禁事件数据<br />（固件版本）
                    ht["NextNum"] = request["NextNum"];        // 请求门禁事件数据<br />（下一条记录序号）
                }
                else if (base.Request.Method.Method == "POST")
                {
                    byte[] arrRequest = Request.Content.ReadAsByteArrayAsync().Result;
                    string content = Encoding.GetEncoding("UTF-8").GetString(arrRequest);
                    // POST bodies are JSON objects decoded into a Hashtable with whatever keys the
                    // client sent; a body that does not decode to an object makes ht null.
                    ht = UploadEvent.JSON.Decode(content) as Hashtable;
                }


                string json1 = ClassHttpAcs.GetStatus(ht);

                // Unlike PostCardEvent, the status reply is encoded as UTF-8.
                return GetHttpResponseMessage(json1, "UTF-8");

            }
            catch (System.Exception ex)
            {
                return GetHttpResponseMessage("-1", "UTF-8");
            }


        }

        /// <summary>
        /// 返回给客户端的数据进行json封装
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        private System.Net.Http.HttpResponseMessage GetHttpResponseMessage(string json, string encodingName = "UTF-8")
        {
            try
            {
                // The response is always 200 OK labelled application/json, even when json carries
                // an error text such as "-1"; encodingName must be a name that
                // Encoding.GetEncoding recognises.
                System.Net.Http.HttpResponseMessage message = Request.CreateResponse(System.Net.HttpStatusCode.OK);
                message.StatusCode = System.Net.HttpStatusCode.OK;
                message.Content = new System.Net.Http.StringContent(json, Encoding.GetEncoding(encodingName), "application/json");
                return message;
            }
            catch
            {
                // If building the reply fails, it is retried with "-1" in UTF-8.
                return GetHttpResponseMessage("-1", "UTF-8");
            }
        }



        [HttpPost]
        public System.Net.Http.HttpResponseMessage GetDogStatus()
        {
            try
            {
                byte[] arrRequest = Request.Content.ReadAsByteArrayAsync().Result;
                // The body is read as GBK here, unlike the UTF-8 reads in the other actions.
                string content = Encoding.GetEncoding("GBK").GetString(arrRequest);


                // Only the first 16 characters of the CheckDog result are kept as the key string
                // for AesEncryption. A shorter result throws in Substring and ends in the "-1"
                // reply.
                string result = InterfaceDataHandle.CheckDog();

                result = result.Substring(0, 16);

                Hashtable htRequest = UploadEvent.JSON.Decode(content) as Hashtable;
                // The dog flag is computed on every request but is only returned once the guid
                // step succeeds.
                bool r = WebServer.FaceCallBack.Dog.GetDogVerification();
                if (htRequest != null)
                {

                    //将传来的json字符串解析
                    Hashtable ht = new Hashtable();
                    // An empty or missing guid starts a handshake. A new GUID in "N" format (32
                    // hex digits, no hyphens) is stored in the static field and sent back
                    // CBC-encrypted with the key above, together with the dog flag.
                    if (DataHandle.ToString(htRequest["guid"], "") == "")
                    {
                        string guid = Guid.NewGuid().ToString("N");
                        AcsDataApiController.guid = guid;
                        ht["guid"] = AesEncryption.Encrypt(guid, result, CipherMode.CBC, PaddingMode.PKCS7);
                        ht["dog"] = r;
                        return GetHttpResponseMessage(UploadEvent.JSON.Encode(ht));
                    }
                    else
                    {
                        // A guid value is treated as a reply: it is decrypted with the same key
                        // and must equal the stored GUID. On a match, the same GUID is encrypted
                        // again and returned with the dog flag.
                        string str_guid = DataHandle.ToString(htRequest["guid"], "");
                        string str = AesEncryption.Decrypt(str_guid, result, CipherMode.CBC, PaddingMode.PKCS7);
                        if (str == AcsDataApiController.guid)
                        {
                            ht["guid"] = AesEncryption.Encrypt(AcsDataApiController.guid, result, CipherMode.CBC, PaddingMode.PKCS7);
                            ht["dog"] = r;
                            return GetHttpResponseMessage(UploadEvent.JSON.Encode(ht));
                        }
                    }
                }

                {
                    // Reached when the body does not decode to a JSON object or the decrypted guid
                    // does not match the stored one.
                    return GetHttpResponseMessage("-1,未提供参数", "UTF-8");
                }
            }
            catch (System.Exception ex)
            {
                return GetHttpResponseMessage("-1", "UTF-8");
            }
        }


        [HttpGet]
        public System.Net.Http.HttpResponseMessage LoadLanIni()
        {
            // Reloads language texts from the ini for the language set in the configuration, then
            // answers "OK". There is no catch here, so a load failure is not turned into a "-1"
            // reply.
            AcsLanguage.ChangeLang.LoadIni(AcsSystem.GlobalAPConfig.Lan.DataModel.Lan);
            return GetHttpResponseMessage("OK");
        }

    }
}
