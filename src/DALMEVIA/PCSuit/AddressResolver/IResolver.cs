/*
 * Declares the contract for resolvers that map a URL to addresses and a title, plus a two-value
 * video format.
 */
namespace DALMEVIA.PCSuit.AddressResolver
{
    internal interface IResolver
    {
        string[] GetAddress(string origURL);
        string GetTitle();
        void SetGuid(string guid);
        bool IsMatch(string url);
    }

    internal enum VideoFormat
    {
        MP4 = 1,
        OTHER = 2
    }
}
