/*
 * Shapes exchanged with the cloud API. CloudParamter is serialized as the request (address, page
 * content, guid), ReturnParameter is read from a reply's data, and Command carries a numeric code,
 * addresses and an optional title.
 */
using System;
namespace DALMEVIA.PCSuit.AddressResolver{
	public class CloudParamter{
		public string url;
		public string content;
		public string guid;
		
		public CloudParamter(){}
		}
	
	public class ReturnParameter{
		public Command[] commands;
		public ReturnParameter(){}
	}
	
	public class Command{
		
		public int code;
		public String[] url;
		public String title;
		/// <summary>
		/// Lets Json.NET create a Command from reply JSON before filling its fields.
		/// </summary>
		public Command(){}
		public Command(int code,String[] url){
			this.code=code;
			this.url=url;
		}
		public Command(int code,String[] url,String title){
			this.code=code;
			this.url=url;
			this.title=title;
		}
	}
}
