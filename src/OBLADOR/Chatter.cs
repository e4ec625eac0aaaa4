using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace OBLADOR
{
	/// <summary>
	/// The device's addresses, and the announcement of a service on the local network (handed on
	/// to XBonjour).
	/// </summary>
	public class Chatter
	{
		XBonjour bonjour = new XBonjour (null);

		public Chatter ()
		{
		}

		public void publish (string name, int port)
		{
			bonjour.publish (name, port);
		}

		// Addresses of the interfaces that are up, as "name=address" pairs.
		public static string ips_raw ()
		{
			var ret = new List<string> ();
			foreach (var ni in NetworkInterface.GetAllNetworkInterfaces ()) {
				if (ni.OperationalStatus != OperationalStatus.Up)
					continue;
				foreach (var ua in ni.GetIPProperties ().UnicastAddresses)
					ret.Add (ni.Name + "=" + ua.Address);
			}
			return string.Join (" ", ret);
		}

		// IPv4 addresses that the host name resolves to.
		public static string ips ()
		{
			var ret = new List<string> ();
			foreach (var a in Dns.GetHostAddresses (Dns.GetHostName ())) {
				if (a.AddressFamily == AddressFamily.InterNetwork)
					ret.Add (a.ToString ());
			}
			return string.Join (" ", ret);
		}
	}
}
