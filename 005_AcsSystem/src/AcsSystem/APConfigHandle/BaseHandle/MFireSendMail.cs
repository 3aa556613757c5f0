/*
 * Plain model of string settings: an IsOpen switch, three recipient addresses and SaveAddress,
 * with no defaults or logic of its own.
 */
namespace AcsSystem.APConfigHandle.BaseHandle
{
    /// <summary>
    /// 火警发送邮件
    /// </summary>
    public class MFireSendMail
    {

        public string IsOpen { get; set; }
        
        public string EmailAddress { get; set; }
       
        public string EmailAddress2 { get; set; }
       
        public string EmailAddress3 { get; set; }
       
        public string SaveAddress { get; set; }
       
    }
}
