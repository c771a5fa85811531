/*
 * Declares a native call in CommonModemInternetDLL.dll taking an APN and phone type, returning an
 * int.
 */
using System.Runtime.InteropServices;

namespace DALMEVIA.PCSuit.Network.Modem
{
    public class ModemInternet
    {
        [DllImport("CommonModemInternetDLL.dll")]
        public static extern int PhoneAsModem(string m_szAPN, string phoneType);
    }
}
