/*
 * Declares an empty internal class with no members or behavior.
 */
using DALMEVIA.PCSuit.Downloading;

namespace DALMEVIA.PCSuit.Network.Protocols
{
    class FtpService
    {        
    }
}
