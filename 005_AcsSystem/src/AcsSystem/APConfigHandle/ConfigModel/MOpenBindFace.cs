/*
 * Plain settings model holding one int property named isBindFace.
 */
namespace AcsSystem.APConfigHandle.ConfigModel
{
    public class MOpenBindFace
    {
        public int isBindFace { get; set; }

    }
}
