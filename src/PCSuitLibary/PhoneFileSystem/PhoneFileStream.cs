/*
 * Declares a public class with no members in the phone file system namespace.
 */
using PCSuitLibary.AdbClient;
using PCSuitLibary.AdbSocket;
using PCSuitLibary.Properties;

namespace PCSuitLibary.PhoneFileSystem
{
    public class PhoneFileStream { }
}
