using WebServer.FaceHandle.HttpCard.BaiDuFace;

namespace WebServer.HttpCard.FaceHandle
{
    /// <summary>
    /// HTTP刷脸验证：人脸照片 1:N 比对得到人员
    /// </summary>
    public static class HttpFaceHandle
    {
        /// <summary>
        /// 按人脸照片(base64)找人员，返回 EmployeeID；找不到返回 ""
        /// </summary>
        public static string GetEmpID(string base64)
        {
            // Empty input returns "" without calling the face search.
            if (string.IsNullOrEmpty(base64)) return "";
            return BaiDuFaceHandle.Search(base64);
        }
    }
}
