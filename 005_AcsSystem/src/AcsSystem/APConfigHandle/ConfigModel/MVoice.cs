/*
 * Plain settings model holding one int property named IsEmpName.
 */
namespace AcsSystem.APConfigHandle.ConfigModel
{
    public class MVoice
    {
        public int IsEmpName { get; set; }
    }
}
