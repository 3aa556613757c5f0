using System.Web;

namespace WebServer.DAL
{
    /// <summary>
    /// Plain property holder for a fingerprint entry; nothing here checks FPIndex or IsAdmin.
    /// </summary>
    public class MFingerprint
    {
        
        /// <summary>
        /// ID
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// EmployeeID
        /// </summary>
        public int EmployeeID { get; set; }
        /// <summary>
        /// FPIndex
        /// </summary>
        public int FPIndex { get; set; }
        /// <summary>
        /// Fingerprint
        /// </summary>
        public string Fingerprint { get; set; }
        /// <summary>
        /// IsAdmin
        /// </summary>
        public int IsAdmin { get; set; }
    }
}
