/*
 * Plain settings model holding one int property named length.
 */
namespace AcsSystem.APConfigHandle.ConfigModel
{
    public class MPasslenth
    {
        public int length { get; set; }

    }
}
