// Stand-in for AcsDog.Dog2, the USB licence dongle's check (native library and dongle, absent here), with the members
// that 009's WebServer.Dog calls. No dongle is ever present: Verification always refuses (0 licensed controllers,
// no type code) and says so through `mes`. No setting, argument or key makes it pass.
using System;

namespace AcsDog
{
    public class Dog2
    {
        /// <summary>Messages of the dongle check.</summary>
        public static event Action<string> mes;

        /// <summary>Checks the dongle against the product key: always false here (no dongle).</summary>
        /// <param name="count">licensed controller count (0)</param>
        /// <param name="typeCode">licence type code ("")</param>
        /// <param name="key">product key</param>
        /// <param name="pass">dongle password</param>
        public static bool Verification(ref int count, ref string typeCode, string key, string pass)
        {
            count = 0;
            typeCode = "";
            mes?.Invoke("AcsDog: no licence dongle found");
            return false;
        }
    }
}
