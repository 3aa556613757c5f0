/*
 * Plain settings model holding one int property named num.
 */
namespace AcsSystem.APConfigHandle.ConfigModel
{
    public class MVisitorCardNum
    {
        public int num { get; set; }
    }
}
