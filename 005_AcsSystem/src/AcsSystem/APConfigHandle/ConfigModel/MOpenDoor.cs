/*
 * Plain settings model holding one int property named times.
 */
namespace AcsSystem.APConfigHandle.ConfigModel
{
    public class MOpenDoor
    {
        public int times { get; set; }
    }
}
