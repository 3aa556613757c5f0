/*
 * Blocking HttpWebRequest helpers that differ in body format, text encoding, timeout, extra
 * headers and failure result. POST bodies are written with an explicit Content-Length where set,
 * then GetResponse is called; non-POST calls send no body and read the reply as UTF-8. On
 * exceptions, several methods return an empty string, HttpreQuest, HttpreQuestjson and
 * HttpreQuestUrlencoded return the exception message, HttpUploadFileHJ returns a fixed message,
 * and HttpUploadFile with a byte array lets the exception reach the caller. Methods that install
 * CheckValidationResult do so on ServicePointManager, a process-wide setting that outlives the
 * call.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace WebServer.HttpCard.BaseHandle.CardDataUnpack
{
    public class HttpHelper
    {
        /// <summary>
        /// HttpReQuest 方式请求服务器(采用byte流)
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="MethodType"></param>
        /// <returns>返回值的问题，有如下情况：1：服务器回了数值，那就是对的，2、服务器没有回数值：返回空并打印出error信息3、如果服务器的请求偏时；返回error</returns>
        public static string HttpreQuest(string url, string data, string MethodType, byte[] byteData = null)
        {
            try
            {
                if (url.StartsWith("https"))
                {
                    ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                }
                // For a URL whose scheme WebRequest does not map to HttpWebRequest, the 'as' cast
                // yields null. The next assignment then throws, and the catch returns that
                // exception's message.
                HttpWebRequest requestretry = (System.Net.WebRequest.Create(url)) as HttpWebRequest;
                // Declared outside the POST branch so the request stream can stay open while the
                // response is read and be closed afterwards.
                Stream requestStream = null;
                requestretry.Method = MethodType;
                requestretry.ContentType = "application/x-www-form-urlencoded";

                //发送数据
                if (MethodType == "POST")
                {
                    requestretry.ContentLength = 0;
                    if (data != null || byteData != null)
                    {
                        byte[] sendData;
                        if (byteData != null)
                        {
                            sendData = byteData;
                        }
                        else
                        {
                            sendData = System.Text.Encoding.UTF8.GetBytes(data);
                        }
                        // Content-Length must equal the byte count written; with multi-byte UTF-8
                        // text it exceeds data.Length.
                        requestretry.ContentLength = sendData.Length;//请求数据流的字节数
                        requestStream = requestretry.GetRequestStream();
                        requestStream.Write(sendData, 0, sendData.Length);
                        requestStream.Flush();
                    }
                    // Timeout is assigned after the body is written, so the 30-second limit
                    // governs GetResponse. The earlier GetRequestStream call runs under the
                    // default timeout of 100 seconds.
                    requestretry.Timeout = 30000;
                    // Expect100Continue belongs to the ServicePoint, which is shared by requests
                    // to the same host, so turning it off here affects them too.
                    requestretry.ServicePoint.Expect100Continue = false;

                    //接收返回数据
                    HttpWebResponse response = (HttpWebResponse)requestretry.GetResponse();

                    // The Content-Encoding header value serves as the encoding name, with UTF-8
                    // when it is empty. A value GetEncoding does not know throws and ends in the
                    // catch.
                    string charSet = response.ContentEncoding;
                    if (charSet == null || charSet.Length < 1)
                    {
                        charSet = "UTF-8";
                    }
                    StreamReader readStream = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(charSet));
                    string result = readStream.ReadToEnd();
                    readStream.Close();
                    // Only a POST that wrote a body opened this stream, hence the null check.
                    if (requestStream != null)
                    {
                        requestStream.Close();
                    }
                    return result;
                }
                else
                {
                    // Non-POST requests send no body, and the reply is read as UTF-8 whatever the
                    // server declares.
                    HttpWebResponse response = (HttpWebResponse)requestretry.GetResponse();
                    requestStream = response.GetResponseStream();
                    StreamReader readStream = new StreamReader(requestStream, Encoding.UTF8);
                    string result = readStream.ReadToEnd();
                    readStream.Close();
                    requestStream.Close();
                    return result;
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        /// <summary>
        /// 上传图片
        /// </summary>
        /// <param name="url"></param>
        /// <param name="byteData"></param>
        /// <returns></returns>
        public static string HttpUploadFile(string url, byte[] byteData)
        {
            // Posts byteData as one multipart part, framed by a boundary built from the current
            // tick count in hex. There is no try block, so network and HTTP errors reach the
            // caller, and a null byteData throws when its length is read.
            HttpWebRequest requestretry = (System.Net.WebRequest.Create(url)) as HttpWebRequest;
            //请求参数可以带cookie
            CookieContainer cookie = new CookieContainer();
            requestretry.CookieContainer = cookie;
            requestretry.AllowAutoRedirect = true;
            requestretry.Method = "POST";
            //略去此方法所示的边界符的生成
            string bdy = DateTime.Now.Ticks.ToString("X");
            requestretry.ContentType = "multipart/form-data;charset=utf-8;boundary=" + bdy;

            // The closing delimiter adds '--' after the boundary to mark the end of the body. The
            // boundary text must not occur inside the file bytes, or the receiver would split the
            // part early.
            byte[] bdyData = Encoding.UTF8.GetBytes("\r\n--" + bdy + "\r\n");
            byte[] endBdyData = Encoding.UTF8.GetBytes("\r\n--" + bdy + "--\r\n");
            string fileKey = "File";
            // The form field name is the literal 'File', and fileKey only fills the filename,
            // which is also 'File'. The blank line after Content-Type separates the part headers
            // from the raw bytes.
            StringBuilder sulist = new StringBuilder(string.Format("Content-Disposition:form-data;name=\"File\";filename=\"{0}\"\r\nContent-Type:application/octet-stream\r\n\r\n", fileKey));
            byte[] fileiData = Encoding.UTF8.GetBytes(sulist.ToString());
            // The body goes out in four writes: opening boundary, part headers, file bytes,
            // closing boundary.
            Stream stream = requestretry.GetRequestStream();
            stream.Write(bdyData, 0, bdyData.Length);
            stream.Write(fileiData, 0, fileiData.Length);
            stream.Write(byteData, 0, byteData.Length);
            stream.Write(endBdyData, 0, endBdyData.Length);
            stream.Close();
            HttpWebResponse response = requestretry.GetResponse() as HttpWebResponse;
            Stream responseStream = response.GetResponseStream();
            StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8);
            string content = streamReader.ReadToEnd();
            streamReader.Close();
            response.Close();
            return content;
        }
        /// <summary>
        /// HttpJsonQuest 方式请求服务器
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="MethodType"></param>
        /// <returns>返回值的问题，有如下情况：1：服务器回了数值，那就是对的，2、服务器没有回数值：返回空并打印出error信息3、如果服务器的请求偏时；返回error</returns>
        public static string HttpJsonQuest(string url, string data, string MethodType)
        {

            try
            {
                if (url.StartsWith("https"))
                {
                    //验证证书  
                    ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                }
                HttpWebRequest requestretry = (System.Net.WebRequest.Create(url)) as HttpWebRequest;

                requestretry.Method = MethodType;
                requestretry.ContentType = "application/json";
                // Starts at 0 so that a POST with null data sends an empty body.
                requestretry.ContentLength = 0;


                //发送数据
                if (MethodType == "POST")
                {
                    if (data != null)
                    {
                        byte[] sendData;
                        sendData = System.Text.Encoding.UTF8.GetBytes(data);

                        requestretry.ContentLength = sendData.Length;//请求数据流的字节数
                        Stream requestStream = requestretry.GetRequestStream();
                        requestStream.Write(sendData, 0, sendData.Length);
                        requestStream.Flush();
                        requestStream.Close();
                    }
                    //接收返回数据
                    HttpWebResponse response = (HttpWebResponse)requestretry.GetResponse();
                    // Same Content-Encoding-as-charset rule as the other POST paths, falling back
                    // to UTF-8.
                    string charSet = response.ContentEncoding;
                    if (charSet == null || charSet.Length < 1)
                    {
                        charSet = "UTF-8";
                    }
                    StreamReader readStream = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(charSet));
                    string result = readStream.ReadToEnd();
                    readStream.Close();

                    return result;
                }
                else
                {
                    //接收返回数据
                    HttpWebResponse response = (HttpWebResponse)requestretry.GetResponse();
                    Stream requestStream = response.GetResponseStream();
                    StreamReader readStream = new StreamReader(requestStream, Encoding.UTF8);
                    string result = readStream.ReadToEnd();
                    readStream.Close();
                    requestStream.Close();
                    return result;
                }

            }
            catch (Exception e)
            {
                return "";
            }
        }
        /// <summary>
        /// https 方式请求服务器
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="MethodType"></param>
        /// <returns>返回值的问题，有如下情况：1：服务器回了数值，那就是对的，2、服务器没有回数值：返回空并打印出error信息3、如果服务器的请求偏时；返回error</returns>
        public static string HttpJsonQuest10(string url, string data, string MethodType)
        {

            try
            {
                if (url.StartsWith("https"))
                {
                    //验证证书  
                    ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                }
                HttpWebRequest requestretry = (System.Net.WebRequest.Create(url)) as HttpWebRequest;

                requestretry.Method = MethodType;
                requestretry.ContentType = "application/json";
                requestretry.ContentLength = 0;
                // Set before any body is written, so the 30 seconds cover both GetRequestStream
                // and GetResponse.
                requestretry.Timeout = 30000;

                // HTTP/1.0 has neither chunked transfer nor 100-continue, so the Content-Length
                // set below is what frames the body.
                requestretry.ProtocolVersion = HttpVersion.Version10;
                requestretry.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 2.0.50727; .NET CLR  3.0.04506.648; .NET CLR 3.5.21022; .NET CLR 3.0.4506.2152; .NET CLR 3.5.30729)";


                //发送数据
                if (MethodType == "POST")
                {
                    if (data != null)
                    {
                        byte[] sendData;
                        // GBK byte counts differ from the character count for Chinese text, so
                        // ContentLength is taken from the encoded array.
                        sendData = System.Text.Encoding.GetEncoding("GBK").GetBytes(data);

                        requestretry.ContentLength = sendData.Length;//请求数据流的字节数
                        Stream requestStream = requestretry.GetRequestStream();
                        requestStream.Write(sendData, 0, sendData.Length);
                        requestStream.Flush();
                        requestStream.Close();
                    }
                    //接收返回数据
                    HttpWebResponse response = (HttpWebResponse)requestretry.GetResponse();
                    string charSet = response.ContentEncoding;
                    if (charSet == null || charSet.Length < 1)
                    {
                        charSet = "UTF-8";
                    }
                    StreamReader readStream = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(charSet));
                    string result = readStream.ReadToEnd();
                    readStream.Close();
                    return result;
                }
                else
                {
                    //接收返回数据
                    HttpWebResponse response = (HttpWebResponse)requestretry.GetResponse();
                    Stream requestStream = response.GetResponseStream();
                    StreamReader readStream = new StreamReader(requestStream, Encoding.UTF8);
                    string result = readStream.ReadToEnd();
                    readStream.Close();
                    requestStream.Close();
                    return result;
                }

            }
            catch (Exception e)
            {
                return "";
            }
        }
        /// <summary>
        /// 开平台GET请求服务器带验证过
        /// </summary>
        /// <param name="Url">地址</param>
        /// <param name="key">开发者key</param>
        /// <param name="ts">时间错</param>
        /// <param name="rcode"></param>
        /// <param name="sign">签名</param>
        /// <returns></returns>
        public static string HttpGet(string Url, string key, string ts, string rcode, string sign)
        {
            try
            {
                System.Net.HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
                request.Method = "GET";
                request.Headers.Add("keyId", key);
                request.Headers.Add("ts", ts);
                request.Headers.Add("rCode", rcode);
                request.Headers.Add("signature", sign);
                request.Timeout = 20000;

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                StreamReader readStream = new StreamReader(response.GetResponseStream(), Encoding.UTF8);
                string result = readStream.ReadToEnd();
                readStream.Close();
                // Closing the response releases its connection for reuse.
                response.Close();

                return result;
            }
            catch (System.Exception e)
            {
                // Any failure, including a timeout or an HTTP error status, returns an empty
                // string.
                return "";
            }
        }
        /// <summary>
        /// https 方式请求服务器
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="MethodType"></param>
        /// <returns>返回值的问题，有如下情况：1：服务器回了数值，那就是对的，2、服务器没有回数值：返回空并打印出error信息3、如果服务器的请求偏时；返回error</returns>
        public static string HttpsJsonQuest(string url, string data, string MethodType)
        {

            try
            {
                //验证证书  
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);

                HttpWebRequest requestretry = (System.Net.WebRequest.Create(url)) as HttpWebRequest;
                // Set before the body is written, so the 3-second limit covers both
                // GetRequestStream and GetResponse.
                requestretry.Timeout = 3000;
                requestretry.Method = MethodType;
                requestretry.ContentType = "application/json";
                requestretry.ContentLength = 0;


                //发送数据
                if (MethodType == "POST")
                {
                    if (data != null)
                    {
                        byte[] sendData;
                        sendData = System.Text.Encoding.UTF8.GetBytes(data);

                        requestretry.ContentLength = sendData.Length;//请求数据流的字节数
                        Stream requestStream = requestretry.GetRequestStream();
                        requestStream.Write(sendData, 0, sendData.Length);
                        requestStream.Flush();
                        requestStream.Close();
                    }
                    //接收返回数据
                    HttpWebResponse response = (HttpWebResponse)requestretry.GetResponse();
                    string charSet = response.ContentEncoding;
                    if (charSet == null || charSet.Length < 1)
                    {
                        charSet = "UTF-8";
                    }
                    StreamReader readStream = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(charSet));
                    string result = readStream.ReadToEnd();
                    readStream.Close();

                    return result;
                }
                else
                {
                    //接收返回数据
                    HttpWebResponse response = (HttpWebResponse)requestretry.GetResponse();
                    Stream requestStream = response.GetResponseStream();
                    StreamReader readStream = new StreamReader(requestStream, Encoding.UTF8);
                    string result = readStream.ReadToEnd();
                    readStream.Close();
                    requestStream.Close();
                    return result;
                }

            }
            catch (Exception e)
            {
                return "";
            }
        }



        /// <summary>
        /// Accepts a server certificate only when SslPolicyErrors is None. Methods here that assign
        /// it to ServicePointManager make it apply process-wide.
        /// </summary>
        public static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            return errors == SslPolicyErrors.None;
        }
        //身份证网络请求
        public static string HttpreQuestjson(string url, string data, string MethodType, byte[] byteData = null)
        {
            try
            {
                HttpWebRequest requestretry = (System.Net.WebRequest.Create(url)) as HttpWebRequest;
                Stream requestStream = null;
                requestretry.Method = MethodType;
                requestretry.ContentType = "application/json";
                ///发送数据
                if (MethodType == "POST")
                {
                    requestretry.ContentLength = 0;
                    if (data != null || byteData != null)
                    {
                        byte[] sendData;
                        if (byteData != null)
                        {
                            sendData = byteData;
                        }
                        else
                        {
                            sendData = System.Text.Encoding.UTF8.GetBytes(data);
                        }
                        requestretry.ContentLength = sendData.Length;//请求数据流的字节数
                        requestStream = requestretry.GetRequestStream();
                        requestStream.Write(sendData, 0, sendData.Length);
                        requestStream.Flush();
                    }
                    // Assigned after the body is written, so this 1-second limit governs only
                    // GetResponse.
                    requestretry.Timeout = 1000;
                    requestretry.ServicePoint.Expect100Continue = false;
                    //接收返回数据
                    HttpWebResponse response = (HttpWebResponse)requestretry.GetResponse();
                    string charSet = response.ContentEncoding;
                    if (charSet == null || charSet.Length < 1)
                    {
                        charSet = "UTF-8";
                    }
                    StreamReader readStream = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(charSet));
                    string result = readStream.ReadToEnd();
                    readStream.Close();
                    // The request stream is closed only after the reply is read, and only if a
                    // body was written.
                    if (requestStream != null) { requestStream.Close(); }
                    return result;
                }
                else
                {
                    HttpWebResponse response = (HttpWebResponse)requestretry.GetResponse();
                    requestStream = response.GetResponseStream();
                    StreamReader readStream = new StreamReader(requestStream, Encoding.UTF8);
                    string result = readStream.ReadToEnd();
                    readStream.Close();
                    requestStream.Close();
                    return result;
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
        /// <summary>
        /// Combines HttpGet's four headers with a UTF-8 JSON body, and MethodType defaults to POST.
        /// Expect100Continue is turned off before the body is sent. No timeout is set, and failures
        /// yield an empty string.
        /// </summary>
        public static string HttpJsonQuestADDHeader(string url, string data, string key, string ts, string rcode, string sign, string MethodType = "POST")
        {
            try
            {
                HttpWebRequest requestretry = (System.Net.WebRequest.Create(url)) as HttpWebRequest;
                requestretry.Method = MethodType;
                requestretry.Headers.Add("keyId", key);
                requestretry.Headers.Add("ts", ts);
                requestretry.Headers.Add("rCode", rcode);
                requestretry.Headers.Add("signature", sign);
                requestretry.ContentType = "application/json";
                requestretry.ContentLength = 0;
                requestretry.ServicePoint.Expect100Continue = false;
                //发送数据
                if (MethodType == "POST")
                {
                    if (data != null)
                    {
                        byte[] sendData;
                        sendData = System.Text.Encoding.UTF8.GetBytes(data);

                        requestretry.ContentLength = sendData.Length;//请求数据流的字节数
                        Stream requestStream = requestretry.GetRequestStream();
                        requestStream.Write(sendData, 0, sendData.Length);
                        requestStream.Flush();
                        requestStream.Close();
                    }
                    //接收返回数据
                    HttpWebResponse response = (HttpWebResponse)requestretry.GetResponse();
                    string charSet = response.ContentEncoding;
                    if (charSet == null || charSet.Length < 1)
                    {
                        charSet = "UTF-8";
                    }
                    StreamReader readStream = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(charSet));
                    string result = readStream.ReadToEnd();
                    readStream.Close();
                    return result;
                }
                else
                {
                    //接收返回数据
                    HttpWebResponse response = (HttpWebResponse)requestretry.GetResponse();
                    Stream requestStream = response.GetResponseStream();
                    StreamReader readStream = new StreamReader(requestStream, Encoding.UTF8);
                    string result = readStream.ReadToEnd();
                    readStream.Close();
                    requestStream.Close();
                    return result;
                }

            }
            catch (Exception e)
            {
                return "";
            }
        }
        /// <summary>
        /// 文件上传接口
        /// </summary>
        /// <param name="url"></param>
        /// <param name="byteData"></param>
        /// <returns></returns>
        public static string HttpUploadFile(string url, string byteData)
        {
            // Posts two multipart text fields: interRequest set to 'true', and interData holding
            // the given string. Both are GBK-encoded and the reply is read as GBK. Exceptions give
            // an empty string.
            try
            {
                HttpWebRequest requestretry = (System.Net.WebRequest.Create(url)) as HttpWebRequest;
                requestretry.Method = "POST";

                //略去此方法所示的边界符的生成
                string bdy = DateTime.Now.Ticks.ToString("X");
                requestretry.ContentType = "multipart/form-data;boundary=" + bdy;

                byte[] bdyData = Encoding.UTF8.GetBytes("\r\n--" + bdy + "\r\n");
                byte[] endBdyData = Encoding.UTF8.GetBytes("\r\n--" + bdy + "--\r\n");
                string tip = "\r\n";
                // Each part is a Content-Disposition line, an empty line, then the value. The same
                // boundary line is written before each part, and the closing boundary after the
                // last.
                string sulist0 = "Content-Disposition: form-data; name=\"interRequest\";" + tip + tip + "true";
                string sulist = "Content-Disposition: form-data; name=\"interData\";" + tip + tip + byteData;
                byte[] fileiData0 = Encoding.GetEncoding("GBK").GetBytes(sulist0);
                byte[] fileiData = Encoding.GetEncoding("GBK").GetBytes(sulist);

                Stream stream = requestretry.GetRequestStream();
                stream.Write(bdyData, 0, bdyData.Length);
                stream.Write(fileiData0, 0, fileiData0.Length);
                stream.Write(bdyData, 0, bdyData.Length);
                stream.Write(fileiData, 0, fileiData.Length);
                stream.Write(endBdyData, 0, endBdyData.Length);
                stream.Close();
                HttpWebResponse response = requestretry.GetResponse() as HttpWebResponse;
                Stream responseStream = response.GetResponseStream();
                StreamReader streamReader = new StreamReader(responseStream, Encoding.GetEncoding("GBK"));
                string content = streamReader.ReadToEnd();
                streamReader.Close();
                response.Close();
                return content;

            }
            catch (Exception e)
            {
                return "";
            }
        }
        /// <summary>
        /// http请求(GBK编码)
        /// </summary>
        /// <param name="url"></param>
        /// <param name="postData"></param>
        /// <returns></returns>
        public static string HttpUploadFileHJ(string url, string postData)
        {
            // Form-urlencoded POST whose body and reply are both GBK. postData is sent as given,
            // with no field encoding done here. Failures return a fixed network-error message
            // instead of an empty string.
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

                string ret = null;
                Encoding encode = Encoding.GetEncoding("GBK");
                // Adds the Accept headers, gzip decompression and a 20-second timeout before
                // Method, ContentType and the body are set.
                init_Request(ref request);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] postdatabyte = encode.GetBytes(postData);

                request.ContentLength = postdatabyte.Length;

                // The using blocks close the request stream before GetResponse and dispose the
                // response and reader even when reading throws.
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(postdatabyte, 0, postdatabyte.Length);
                }

                using (WebResponse wr = request.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(wr.GetResponseStream(), encode))
                    {
                        ret = sr.ReadToEnd();
                    }
                }

                return ret;

            }
            catch (Exception e)
            {
                return "网络请求错误,请检查网络";
            }
        }
        /// <summary>
        /// Setup used by HttpUploadFileHJ: a broad Accept header, zh-cn language preference,
        /// compressed-reply headers and a 20-second timeout. AutomaticDecompression set to GZip
        /// lets ReadToEnd see plain text for gzip replies.
        /// </summary>
        static void init_Request(ref HttpWebRequest request)
        {
            request.Accept = "*,*/*";
            request.Headers.Add("Accept-Language", "zh-cn");
            request.Headers.Add("Accept-Encoding", "gzip, deflate");
            request.AutomaticDecompression = DecompressionMethods.GZip;
            request.Timeout = 20000;
        }
        /// <summary>
        /// HttpHandle网络请求(UTF8编码url编码格式)
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="MethodType"></param>
        /// <returns>返回值的问题，有如下情况：1：服务器回了数值，那就是对的，2、服务器没有回数值：返回空并打印出error信息3、如果服务器的请求偏时；返回error</returns>
        public static string HttpreQuestUrlencoded(string url, string data, string MethodType = "POST", byte[] byteData = null)
        {
            try
            {
                HttpWebRequest requestretry = (System.Net.WebRequest.Create(url)) as HttpWebRequest;
                Stream requestStream = null;
                requestretry.Method = MethodType;
                requestretry.ContentType = "application/x-www-form-urlencoded";
                ///发送数据
                if (MethodType == "POST")
                {
                    requestretry.ContentLength = 0;
                    if (data != null || byteData != null)
                    {
                        byte[] sendData;
                        if (byteData != null)
                        {
                            sendData = byteData;
                        }
                        else
                        {
                            sendData = System.Text.Encoding.UTF8.GetBytes(data);
                        }
                        requestretry.ContentLength = sendData.Length;//请求数据流的字节数
                        requestStream = requestretry.GetRequestStream();
                        requestStream.Write(sendData, 0, sendData.Length);
                        requestStream.Flush();
                    }
                    // The 5-second limit is set after the body is written, so it governs
                    // GetResponse rather than GetRequestStream.
                    requestretry.Timeout = 5000;
                    requestretry.ServicePoint.Expect100Continue = false;
                    //接收返回数据
                    HttpWebResponse response = (HttpWebResponse)requestretry.GetResponse();

                    string charSet = response.ContentEncoding;
                    if (charSet == null || charSet.Length < 1)
                    {
                        charSet = "GBK";
                    }
                    StreamReader readStream = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(charSet));
                    string result = readStream.ReadToEnd();
                    readStream.Close();
                    // The stream opened for the body is closed only after the reply has been read,
                    // and only if a body was written.
                    if (requestStream != null) { requestStream.Close(); }
                    return result;
                }
                else
                {
                    HttpWebResponse response = (HttpWebResponse)requestretry.GetResponse();
                    requestStream = response.GetResponseStream();
                    StreamReader readStream = new StreamReader(requestStream, Encoding.UTF8);
                    string result = readStream.ReadToEnd();
                    readStream.Close();
                    requestStream.Close();
                    return result;
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }
    }
}
