/*
 * Reply shape carrying a task id, code, message and untyped data.
 */
namespace WebServer.Face.KfFace2.Model {

  public class MKfReturn {
     
    public string taskid { get; set; }
    public int code { get; set; }
    public object data { get; set; }
    public string msg { get; set; }
    
  }
}
