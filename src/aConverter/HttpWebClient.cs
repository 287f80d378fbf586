/*
 * Makes every request issued through this WebClient carry the same lazily created CookieContainer,
 * so cookies set by one response are sent on later requests from the same instance.
 */
using System;
using System.Net;

namespace aConverter
{
	/// <summary>
	/// Extend System.Net.WebClient to add a CookieContainer
	/// </summary>
    
		public class HttpWebClient : WebClient
		{

			private CookieContainer myContainer;
			private HttpWebRequest myRequest;

			public CookieContainer Cookies 
			{ 
				get 
				{
					if(myContainer == null)
					{myContainer = new CookieContainer();}
					return myContainer;
				}
				set {myContainer = value;}
			}

			protected override WebRequest GetWebRequest(Uri address)
			{
			 myRequest = (HttpWebRequest)base.GetWebRequest(address);
			 myRequest.CookieContainer = Cookies;
			 return myRequest;
			}//GetWebRequest

			/// <summary>
			/// Both overrides answer from the request stored by GetWebRequest instead of the one
			/// passed in, so GetWebRequest must have run first on this instance.
			/// </summary>
			protected override WebResponse GetWebResponse(WebRequest request)
			{
				 return myRequest.GetResponse();
			}//GetWebResponse

			protected override WebResponse GetWebResponse (WebRequest request,
															IAsyncResult result)
			{
				return myRequest.EndGetResponse(result);
			}//GetWebResponse

		}//http webclient
	
}
