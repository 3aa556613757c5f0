/*
 * Declares the public class controllerTCPChanne, which has no members.
 */
namespace AcsTcp
{
    public class controllerTCPChanne
    {
    }
}
