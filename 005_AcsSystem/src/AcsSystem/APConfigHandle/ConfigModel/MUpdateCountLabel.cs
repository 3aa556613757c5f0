/*
 * Plain settings model holding one string property named time.
 */
namespace AcsSystem.APConfigHandle.ConfigModel
{
    public class MUpdateCountLabel
    {
        public string time { get; set; }
    }
}
