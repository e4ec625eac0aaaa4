using System;

namespace LordaRel.IOSLib
{
	// The one setting that points the outside web hosts (tile servers, chart publishers, weather,
	// fleet and seafarer feeds, the fixed peer address) at another machine: the environment
	// variable NAVAPP_HOSTS, the root of a server that answers for all of them. A request for
	// http://HOST[:PORT]/PATH then goes to NAVAPP_HOSTS/HOST[:PORT]/PATH; unset, it goes out as it is.
	public static class WebHosts
	{
		public static string url (string url)
		{
			string root = Environment.GetEnvironmentVariable ("NAVAPP_HOSTS");
			if (string.IsNullOrEmpty (root))
				return url;
			Uri uri = new Uri (url);
			return root.TrimEnd ('/') + "/" + uri.Authority + uri.PathAndQuery;
		}
	}
}
