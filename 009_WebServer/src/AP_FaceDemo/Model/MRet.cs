using System.Collections.Generic;

namespace AP_FaceDemo.Model
{
    /// <summary>
    /// AP人脸协议: 平台返回给设备的数据 {code, message, data}
    /// </summary>
    public class MRet<T>
    {
        /// <summary>
        /// DataHandle.GetRetJsonData always sets code to "1" and message to "".
        /// </summary>
        public string code { get; set; }
        public string message { get; set; }
        public T data { get; set; }
    }

    /// <summary>
    /// AP人脸协议: 平台发给设备的任务 {method, data}
    /// </summary>
    public class MSendData<T>
    {
        public string method { get; set; }
        public T data { get; set; }
    }

    /// <summary>
    /// AP人脸协议: 设备上的一个人员
    /// </summary>
    public class MPerson
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string CardNo { get; set; }
        public string IdCardNum { get; set; }
        public string FaceId { get; set; }
    }

    /// <summary>
    /// AP人脸协议: 下发一个人员(含人脸照片 base64)
    /// </summary>
    public class MAddPerson : MPerson
    {
        /// <summary>
        /// Inline photo as base64, as produced by DataHandle.GetEmployeePhotoBase64. That helper
        /// yields "" when the file can't be read.
        /// </summary>
        public string ImgBase64 { get; set; }
    }
}
