/*
 * Carries one EmpStrategy row: its ID, numeric SType and JsonData text.
 */
namespace WebServer.DAL.Model
{
    /// <summary>
    /// 员工策略类型 MEmpStrategy
    /// </summary>
    public class MEmpStrategy
    {
        public int ID { get; set; }
  
        public int SType { get; set; }
  
        public string JsonData { get; set; }
	
	}
}
