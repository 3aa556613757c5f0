/*
 * Plain model of mail-server settings, all held as strings, the port included. Only EmailType has
 * an initializer, set to "1".
 */
namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class MEmail
    {
        public string FromEmailPassword { get; set; }
       
        public string EmailPort { get; set; }
      
        public string EmailHostName { get; set; }
       
        public string FromEmailAddress { get; set; }
        /// <summary>
        /// 是否启用Ssl
        /// </summary>
        public string EmailType { get; set; }= "1";
    }
}
