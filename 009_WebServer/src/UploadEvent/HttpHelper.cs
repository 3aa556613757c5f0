/*
 * Sends HTTP requests with HttpWebRequest and returns the response body as a string, in variants
 * that differ in content type (form-urlencoded, JSON, multipart), text encoding (UTF-8 or GBK),
 * timeout, protocol version and extra headers. Each method builds its own request, writes a body
 * only for POST, then reads the whole reply into a string; wherever a GET branch exists, the reply
 * is decoded as UTF-8. Several methods install CheckValidationResult as the process-wide
 * certificate callback, and that setting stays in effect for later HTTPS requests in the process.
 * Most failures come back as a string, namely an empty string, the exception message or a fixed
 * text depending on the method. The byte-array HttpUploadFile overload has no catch at all.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace UploadEvent
{
    public class HttpHelper
    {
        /// <summary>
        /// Shared logger used only by HttpJsonQuest to record failures; HttpGet logs through
        /// UploadLog, and the other methods do not log.
        /// </summary>
        private static WebServer.NewBaseLog log = new WebServer.NewBaseLog("HttpHelper", 2);

        //form请求post,get
        //www-form-urlencoded
        public static string HttpreQuest(string url, string data, string MethodType, byte[] byteData = null)
        {
            // Sends a form-urlencoded request. For POST, the body is byteData when given,
            // otherwise data encoded as UTF-8, and empty when both are null. Any exception,
            // including an HTTP error status thrown by GetResponse, returns its message as the
            // result, so a failure looks like a response body to the caller.
            try
            {
                // The callback is set on the static ServicePointManager, so it stays in place for
                // all later HTTPS requests, not just this one.
                if (url.StartsWith("https"))
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                }
                // The as-cast yields null for a scheme WebRequest does not map to HTTP, such as
                // ftp, and the next line then throws inside the try.
                HttpWebRequest request = System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest;
                Stream _stream = null;
                request.Method = MethodType;
                request.ContentType = "application/x-www-form-urlencoded";
                HttpWebResponse resopnse;
                StreamReader sr;
                if (MethodType == "POST")
                {
                    // ContentLength starts at 0 so that a POST with no data still sends a valid
                    // empty body; the real byte count replaces it below.
                    request.ContentLength = 0L;
                    if (data != null || byteData != null)
                    {
                        byte[] dataByte;
                        if (byteData != null)
                        {
                            dataByte = byteData;
                        }
                        else
                        {
                            dataByte = Encoding.UTF8.GetBytes(data);

                        }
                        request.ContentLength = dataByte.Length;
                        _stream = request.GetRequestStream();

                        _stream.Write(dataByte, 0, dataByte.Length);
                        _stream.Flush();
                    }
                    request.Timeout = 30000;
                    // Turning off Expect100Continue keeps the Expect: 100-continue header off the
                    // request, so the server is not asked for an interim reply.
                    request.ServicePoint.Expect100Continue = false;
                    resopnse = request.GetResponse() as HttpWebResponse;

                    // ContentEncoding is the Content-Encoding header and is used here as the
                    // charset name; when it is missing, the body is read as UTF-8. A value that
                    // Encoding.GetEncoding does not recognise throws and ends in the catch.
                    string charSet = resopnse.ContentEncoding;

                    if (charSet == null || charSet.Length < 1)
                    {
                        charSet = "UTF-8";

                    }
                    sr = new StreamReader(resopnse.GetResponseStream(), Encoding.GetEncoding(charSet));
                    String Resutl = sr.ReadToEnd();
                    sr.Close();
                    // _stream is non-null only when a body was written, and it is closed only
                    // after the response has been read.
                    if (_stream != null)
                    {
                        _stream.Close();
                    }
                    return Resutl;
                }
                else
                {
                    // GET sends no body and decodes the reply as UTF-8, whatever the response
                    // headers say.
                    resopnse = request.GetResponse() as HttpWebResponse;
                    _stream = resopnse.GetResponseStream();

                    sr = new StreamReader(_stream, Encoding.UTF8);
                    string res = sr.ReadToEnd();
                    sr.Close();
                    _stream.Close();
                    return res;
                }
            }
            catch (Exception ex)
            {
                
                return ex.Message;
            }
        }

        /// <summary>
        /// Posts byteData as a single multipart/form-data file part named File, with filename File
        /// and type application/octet-stream. There is no try/catch, so network errors and HTTP
        /// error statuses reach the caller as exceptions.
        /// </summary>
        public static string HttpUploadFile(string url, byte[] byteData)
        {
            HttpWebRequest request = System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest;
            // A new CookieContainer per call lets cookies set during automatic redirects be sent
            // on the next hop; nothing is kept between calls.
            System.Net.CookieContainer cookies = new System.Net.CookieContainer();
            request.CookieContainer = cookies;
            request.AllowAutoRedirect = true;
            request.Method = "POST";
            // The boundary is the current DateTime tick count in hexadecimal, so it differs
            // between calls unless two calls fall on the same tick.
            string boundary = DateTime.Now.Ticks.ToString("X");
            request.ContentType = "multipart/form-data;charset=utf-8;boundary=" + boundary;
            // Each part opens with CRLF, two dashes and the boundary, and the closing marker adds
            // two trailing dashes. The body is written as boundary, part header, file bytes, then
            // closing marker.
            byte[] itemBoundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");
            byte[] endBoundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");

            string fileName = "File";
            StringBuilder sbHeader = new StringBuilder(string.Format("Content-Disposition:form-data;name=\"File\";filename=\"{0}\"\r\nContent-Type:application/octet-stream\r\n\r\n", fileName));

            byte[] postHeaderBytes = Encoding.UTF8.GetBytes(sbHeader.ToString());
            Stream postStream = request.GetRequestStream();
            postStream.Write(itemBoundaryBytes, 0, itemBoundaryBytes.Length);
            postStream.Write(postHeaderBytes, 0, postHeaderBytes.Length);
            postStream.Write(byteData, 0, byteData.Length);
            postStream.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);
            // Closing the request stream finishes the body, and this has to happen before
            // GetResponse is called.
            postStream.Close();

            HttpWebResponse response = request.GetResponse() as HttpWebResponse;
            Stream instream = response.GetResponseStream();
            StreamReader sr = new StreamReader(instream, Encoding.UTF8);
            //返回结果网页（html）代码
            string content = sr.ReadToEnd();
            sr.Close();
            response.Close();
            return content;
        }

        /// <summary>
        /// Sends a JSON request, with the POST body encoded as UTF-8. On any failure it logs the
        /// message to the class logger and returns an empty string.
        /// </summary>
        public static string HttpJsonQuest(string url, string data, string MethodType)
        {
            try
            {
                if (url.StartsWith("https"))
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                    // For https URLs it also sets the process-wide allowed protocols to TLS 1.0,
                    // 1.1 and 1.2, which affects every later connection in the process.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                }
                HttpWebRequest request = System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest;
                request.Method = MethodType;
                request.ContentType = "application/json";
                request.ContentLength = 0L;
                Stream _stream;
                if (MethodType == "POST")
                {
                    //POST
                    if (data != null)
                    {
                        byte[] dataByte = Encoding.UTF8.GetBytes(data);
                        request.ContentLength = dataByte.Length;
                        _stream = request.GetRequestStream();
                        _stream.Write(dataByte, 0, dataByte.Length);
                        _stream.Flush();
                        // The request stream is closed right after writing, before GetResponse
                        // runs.
                        _stream.Close();
                    }
                    var resopnse = request.GetResponse() as HttpWebResponse;

                    string charSet = resopnse.ContentEncoding;
                    if (charSet == null || charSet.Length < 1)
                    {
                        charSet = "UTF-8";
                    }
                    var sr = new StreamReader(resopnse.GetResponseStream(), Encoding.GetEncoding(charSet));
                    var Result = sr.ReadToEnd();
                    sr.Close();
                    return Result;
                }
                else
                {
                    //GET
                    var resopnse = request.GetResponse() as HttpWebResponse;
                    _stream = resopnse.GetResponseStream();

                    var sr = new StreamReader(_stream, Encoding.UTF8);
                    string res = sr.ReadToEnd();
                    sr.Close();
                    _stream.Close();
                    return res;
                }
            }
            catch (Exception ex)
            {
                log.SetLog(ex.Message);
                return "";
            }
        }

        /// <summary>
        /// JSON variant that uses HTTP/1.0, a 30-second timeout and a fixed browser User-Agent.
        /// Failures return an empty string and are not logged.
        /// </summary>
        public static string HttpJsonQuest10(string url, string data, string MethodType)
        {
            try
            {
                if (url.StartsWith("https"))
                {
                    System.Net.ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                }
                HttpWebRequest request = System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest;
                request.Method = MethodType;
                request.ContentType = "application/json";
                request.ContentLength = 0L;
                request.Timeout = 30000;
                request.ProtocolVersion = HttpVersion.Version10;
                request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 2.0.50727; .NET CLR  3.0.04506.648; .NET CLR 3.5.21022; .NET CLR 3.0.4506.2152; .NET CLR 3.5.30729)";
                Stream _stream;
                if (MethodType == "POST")
                {
                    //POST
                    if (data != null)
                    {
                        // GBK applies only to the request body, and the content type names no
                        // charset. The reply is still decoded by its Content-Encoding value,
                        // falling back to UTF-8.
                        byte[] dataByte = Encoding.GetEncoding("GBK").GetBytes(data);
                        request.ContentLength = dataByte.Length;
                        _stream = request.GetRequestStream();
                        _stream.Write(dataByte, 0, dataByte.Length);
                        _stream.Flush();
                        _stream.Close();
                    }
                    var resopnse = request.GetResponse() as HttpWebResponse;

                    string charSet = resopnse.ContentEncoding;
                    if (charSet == null || charSet.Length < 1)
                    {
                        charSet = "UTF-8";
                    }
                    var sr = new StreamReader(resopnse.GetResponseStream(), Encoding.GetEncoding(charSet));
                    var Result = sr.ReadToEnd();
                    sr.Close();
                    return Result;
                }
                else
                {
                    //GET
                    var resopnse = request.GetResponse() as HttpWebResponse;
                    _stream = resopnse.GetResponseStream();

                    var sr = new StreamReader(_stream, Encoding.UTF8);
                    string res = sr.ReadToEnd();
                    sr.Close();
                    _stream.Close();
                    return res;
                }
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Issues a GET carrying keyId, ts, rCode and signature headers exactly as passed; this
        /// method computes none of them. It waits up to 20 seconds and decodes the reply as UTF-8.
        /// On failure it logs to UploadLog and returns an empty string.
        /// </summary>
        public static string HttpGet(string Url, string key, string ts, string rcode, string sign)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
                request.Method = "GET";
                request.Headers.Add("keyId", key);
                request.Headers.Add("ts", ts);
                request.Headers.Add("rCode", rcode);
                request.Headers.Add("signature", sign);
                request.Timeout = 20000;
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream myResponseStream = response.GetResponseStream();
                StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.UTF8);
                string retString = myStreamReader.ReadToEnd();
                myStreamReader.Close();
                myResponseStream.Close();
                response.Close();
                return retString;
            }
            catch (Exception ex)
            {
                UploadLog.SetLog("下载人员Get请求：" + ex.Message);
                return "";
            }
        }


        #region
        public static string HttpsJsonQuest(string url, string data, string MethodType)
        {
            try
            {
                // Unlike HttpJsonQuest, this installs the certificate callback whatever the URL
                // scheme and leaves the protocol list unchanged. Failures return an empty string
                // without logging.
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                HttpWebRequest request = System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest;
                request.Method = MethodType;
                request.ContentType = "application/json";
                request.ContentLength = 0L;
                Stream _stream;
                if (MethodType == "POST")
                {
                    //POST
                    if (data != null)
                    {
                        byte[] dataByte = Encoding.UTF8.GetBytes(data);
                        request.ContentLength = dataByte.Length;
                        _stream = request.GetRequestStream();
                        _stream.Write(dataByte, 0, dataByte.Length);
                        _stream.Flush();
                        _stream.Close();
                    }

                    var resopnse = request.GetResponse() as HttpWebResponse;

                    string charSet = resopnse.ContentEncoding;
                    if (charSet == null || charSet.Length < 1)
                    {
                        charSet = "UTF-8";
                    }
                    var sr = new StreamReader(resopnse.GetResponseStream(), Encoding.GetEncoding(charSet));
                    var Result = sr.ReadToEnd();
                    sr.Close();
                    return Result;
                }
                else
                {
                    //GET
                    var resopnse = request.GetResponse() as HttpWebResponse;
                    _stream = resopnse.GetResponseStream();

                    var sr = new StreamReader(_stream, Encoding.UTF8);
                    string res = sr.ReadToEnd();
                    sr.Close();
                    _stream.Close();
                    return res;
                }
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Accepts a server certificate only when the platform reported no SSL policy errors. This
        /// gives the same outcome as the default check for a name mismatch, an untrusted chain or a
        /// missing certificate.
        /// </summary>
        public static bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        }
        #endregion

        #region UploadPeopleInfo
        /// <summary>
        /// JSON counterpart of HttpreQuest, with the same rule that byteData wins over data and the
        /// same error-message result. It never installs the certificate callback and allows only
        /// 1000 ms for the response.
        /// </summary>
        public static string HttpreQuestjson(string url, string data, string MethodType, byte[] byteData = null)
        {
            try
            {
                HttpWebRequest request = System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest;
                Stream _stream = null;
                request.Method = MethodType;
                request.ContentType = "application/json";
                HttpWebResponse resopnse;
                StreamReader sr;
                if (MethodType == "POST")
                {
                    request.ContentLength = 0L;
                    if (data != null || byteData != null)
                    {
                        byte[] dataByte;
                        if (byteData != null)
                        {
                            dataByte = byteData;
                        }
                        else
                        {
                            dataByte = Encoding.UTF8.GetBytes(data);

                        }
                        request.ContentLength = dataByte.Length;
                        _stream = request.GetRequestStream();

                        _stream.Write(dataByte, 0, dataByte.Length);
                        _stream.Flush();
                    }
                    // One second: a slower server makes GetResponse throw, and the method then
                    // returns the timeout message as its result.
                    request.Timeout = 1000;
                    request.ServicePoint.Expect100Continue = false;
                    resopnse = request.GetResponse() as HttpWebResponse;

                    string charSet = resopnse.ContentEncoding;

                    if (charSet == null || charSet.Length < 1)
                    {
                        charSet = "UTF-8";

                    }
                    sr = new StreamReader(resopnse.GetResponseStream(), Encoding.GetEncoding(charSet));
                    String Resutl = sr.ReadToEnd();
                    sr.Close();
                    if (_stream != null)
                    {
                        _stream.Close();
                    }
                    return Resutl;
                }
                else
                {
                    resopnse = request.GetResponse() as HttpWebResponse;
                    _stream = resopnse.GetResponseStream();

                    sr = new StreamReader(_stream, Encoding.UTF8);
                    string res = sr.ReadToEnd();
                    sr.Close();
                    _stream.Close();
                    return res;
                }
            }
            catch (Exception ex)
            {

                return ex.Message;
            }
        }
        #endregion

        #region Http添加公共请求头
        /// <summary>
        /// Adds the same four headers as HttpGet to a JSON request that defaults to POST. No
        /// Timeout is set, so the HttpWebRequest default of 100 seconds applies. Failures return an
        /// empty string.
        /// </summary>
        public static string HttpJsonQuestADDHeader(string url, string data, string key, string ts, string rcode, string sign, string MethodType = "POST")
        {
            try
            {
                HttpWebRequest request = System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest;
                request.Method = MethodType;
                request.Headers.Add("keyId", key);
                request.Headers.Add("ts", ts);
                request.Headers.Add("rCode", rcode);
                request.Headers.Add("signature", sign);
                request.ContentType = "application/json";
                request.ContentLength = 0L;
                // This is set before the body is written, so the request goes out without Expect:
                // 100-continue.
                request.ServicePoint.Expect100Continue = false;
                Stream _stream;
                if (MethodType == "POST")
                {
                    //POST
                    if (data != null)
                    {
                        byte[] dataByte = Encoding.UTF8.GetBytes(data);
                        request.ContentLength = dataByte.Length;
                        _stream = request.GetRequestStream();
                        _stream.Write(dataByte, 0, dataByte.Length);
                        _stream.Flush();
                        _stream.Close();
                    }
                    var resopnse = request.GetResponse() as HttpWebResponse;

                    string charSet = resopnse.ContentEncoding;
                    if (charSet == null || charSet.Length < 1)
                    {
                        charSet = "UTF-8";
                    }
                    var sr = new StreamReader(resopnse.GetResponseStream(), Encoding.GetEncoding(charSet));
                    var Result = sr.ReadToEnd();
                    sr.Close();
                    return Result;
                }
                else
                {
                    //GET
                    var resopnse = request.GetResponse() as HttpWebResponse;
                    _stream = resopnse.GetResponseStream();

                    var sr = new StreamReader(_stream, Encoding.UTF8);
                    string res = sr.ReadToEnd();
                    sr.Close();
                    _stream.Close();
                    return res;
                }
            }
            catch (Exception ex)
            {
                return "";
            }
        }
        #endregion

        #region HttpUploadFile 添加公共数据头
        /// <summary>
        /// Overload chosen by a string argument. It sends two form-data fields rather than a file:
        /// interRequest with the text true, and interData with the given string. Returns an empty
        /// string on failure.
        /// </summary>
        public static string HttpUploadFile(string url, string byteData)
        {
            try
            {
                HttpWebRequest request = System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest;
                request.Method = "POST";
                string boundary = DateTime.Now.Ticks.ToString("X");
                request.ContentType = "multipart/form-data;boundary=" + boundary;
                byte[] itemBoundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");
                byte[] endBoundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");

                string Enter ="\r\n";
                // Each part is its header line, a blank line and then the value; the header line
                // ends with a semicolon after the field name.
                string interRequest = "Content-Disposition: form-data; name=\"interRequest\";" + Enter + Enter + "true";
                string interData = "Content-Disposition: form-data; name=\"interData\";" + Enter + Enter + byteData;

                // Field text is GBK-encoded while boundaries are UTF-8. The boundary holds only
                // hex digits, dashes and CRLF, which encode the same way in both.
                byte[] interRequestBytes = Encoding.GetEncoding("GBK").GetBytes(interRequest);
                byte[] interDataHeaderBytes = Encoding.GetEncoding("GBK").GetBytes(interData);

                Stream postStream = request.GetRequestStream();
                // Body layout: boundary, interRequest part, boundary, interData part, closing
                // boundary.
                postStream.Write(itemBoundaryBytes, 0, itemBoundaryBytes.Length);
                postStream.Write(interRequestBytes, 0, interRequestBytes.Length);
                postStream.Write(itemBoundaryBytes, 0, itemBoundaryBytes.Length);
                postStream.Write(interDataHeaderBytes, 0, interDataHeaderBytes.Length);
                postStream.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);
                postStream.Close();

                HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                Stream instream = response.GetResponseStream();
                // The reply is decoded as GBK regardless of its headers.
                StreamReader sr = new StreamReader(instream, Encoding.GetEncoding("GBK"));
                //返回结果网页（html）代码
                string content = sr.ReadToEnd();
                sr.Close();
                response.Close();
                return content;
            }
            catch (Exception ex)
            {
                return "";
            }
        }
        #endregion

        #region HttpUploadFile 添加公共数据头
        /// <summary>
        /// Posts postData as a GBK-encoded form-urlencoded body, sent as given without URL-encoding
        /// here, and decodes the reply as GBK. The using blocks close the stream and response even
        /// when reading fails. On any error it returns a fixed message text instead of throwing.
        /// </summary>
        public static string HttpUploadFileHJ(string url,string postData)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                string responseData = null;
                Encoding DEFAULT_CHARSET = Encoding.GetEncoding("GBK");

                
                // Runs before GetRequestStream, because headers can no longer be changed once the
                // body has started.
                init_Request(ref request);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] data = DEFAULT_CHARSET.GetBytes(postData);
                request.ContentLength = data.Length;
                using (Stream outputStream = request.GetRequestStream())
                {
                    outputStream.Write(data, 0, data.Length);
                }
                using (WebResponse response = request.GetResponse())
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream(), DEFAULT_CHARSET))
                    {
                        responseData = reader.ReadToEnd();
                    }
                }
                return responseData;
            }
            catch (Exception er)
            {
                return "网络请求错误,请检查网络";
            }
        }

        /// <summary>
        /// Requests gzip or deflate but enables automatic decompression for GZip only. It also
        /// limits the request to 20 seconds and asks for a zh-cn reply.
        /// </summary>
        private static void init_Request(ref HttpWebRequest request)
        {
            request.Accept = "*,*/*";
            request.Headers.Add("Accept-Language", "zh-cn");
            request.Headers.Add("Accept-Encoding", "gzip, deflate");
            request.AutomaticDecompression = DecompressionMethods.GZip;
            request.Timeout = 20000;
        }
        #endregion

        #region 表单请求
        //www-form-urlencoded
        public static string HttpreQuestUrlencoded(string url, string data,string MethodType = "POST", byte[] byteData = null)
        {
            // Same flow as HttpreQuest, with these differences: POST is the default method, no
            // certificate callback is installed, the response timeout is 5 seconds, and GBK
            // replaces UTF-8 as the fallback charset for POST replies. GET replies are still read
            // as UTF-8.
            try
            {
                HttpWebRequest request = System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest;
                Stream _stream = null;
                request.Method = MethodType;
                request.ContentType = "application/x-www-form-urlencoded";
                HttpWebResponse resopnse;
                StreamReader sr;
                if (MethodType == "POST")
                {
                    request.ContentLength = 0L;
                    if (data != null || byteData != null)
                    {
                        byte[] dataByte;
                        if (byteData != null)
                        {
                            dataByte = byteData;
                        }
                        else
                        {
                            dataByte = Encoding.UTF8.GetBytes(data);

                        }
                        request.ContentLength = dataByte.Length;
                        _stream = request.GetRequestStream();

                        _stream.Write(dataByte, 0, dataByte.Length);
                        _stream.Flush();
                    }
                    request.Timeout = 5000;
                    request.ServicePoint.Expect100Continue = false;
                    resopnse = request.GetResponse() as HttpWebResponse;

                    string charSet = resopnse.ContentEncoding;

                    if (charSet == null || charSet.Length < 1)
                    {
                        charSet = "GBK";
                    }
                    sr = new StreamReader(resopnse.GetResponseStream(), Encoding.GetEncoding(charSet));
                    String Resutl = sr.ReadToEnd();
                    sr.Close();
                    if (_stream != null)
                    {
                        _stream.Close();
                    }
                    return Resutl;
                }
                else
                {
                    resopnse = request.GetResponse() as HttpWebResponse;
                    _stream = resopnse.GetResponseStream();

                    sr = new StreamReader(_stream, Encoding.UTF8);
                    string res = sr.ReadToEnd();
                    sr.Close();
                    _stream.Close();
                    return res;
                }
            }
            catch (Exception ex)
            {

                // The exception message is returned in place of a response body, so callers see it
                // as ordinary text.
                return ex.Message;
            }
        }
        #endregion
    }
}
