/*
 * Session id and address handed to ResolveThread as its state object.
 */
namespace DALMEVIA.PCSuit.AddressResolver
{
	class ThreadArgs
	{
		public int sid;
		public string url;
		
		public ThreadArgs()
		{
		}
	}
}
