/*
 * Holds the CardNoFormat string that CardNoFormatNode loads from its node.
 */
namespace AcsSystem.APConfigHandle.ConfigModel
{
    public class MCardNoFormat
    {
        public string CardNoFormat { get; set; }
    }
}
