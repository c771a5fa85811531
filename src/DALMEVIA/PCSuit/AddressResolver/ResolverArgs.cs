/*
 * Event data holding a resolved address or an error message, with the stage the resolving reached.
 */
using System;

namespace DALMEVIA.PCSuit.AddressResolver
{
	public class ResolverArgs : EventArgs
	{
		public string address;
		public string error;
		public ResolverArgs.ResolvingState state;
		
		public enum ResolvingState{
			NOT_STARTED,
			INITIATING,
			RESOLVING,
			GET_RESULT,
			ERROR
		}
	}
}
