/*
 * Plain settings model holding one string property named Lan.
 */
namespace AcsSystem.APConfigHandle.ConfigModel
{
    public class MLan
    {
        public string Lan { get; set; }
    }
}
