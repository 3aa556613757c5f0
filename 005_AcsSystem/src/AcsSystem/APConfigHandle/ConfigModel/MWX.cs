/*
 * Plain settings model with a bool IsOpenPassword and an int px.
 */
namespace AcsSystem.APConfigHandle.ConfigModel
{
    public class MWX
    {
        public bool IsOpenPassword { get; set; }

        ///<summary>
        ///默认页
        ///</summary>
        public int px { get; set; }
    }
}
