/*
 * Discovers and advertises Bonjour services of one TCP type in the "local." domain. browse starts
 * a browser and resolves each found service with a 100-second timeout. Each resolved service is
 * stored in net_nodes under its name, and BonjourChanged fires "added"; a removal drops the entry
 * and fires "removed". publish advertises this instance under myname and myport, and unpublish
 * stops it, setting unpublish_complete once the Stopped event arrives. nodes_active turns the
 * stored services into NetNode values, leaving out this instance's own name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using	System.Net;
using	System.Net.Sockets;
using System.Security.Cryptography;
using Newtonsoft.Json;

using Foundation;
using UIKit;

using OBLADOR;

namespace OBLADOR
{
	public class XBonjour
	{
		private NSNetServiceBrowser browser;
		/// <summary>
		/// Keyed by service name; a later resolution of the same name replaces the earlier one.
		/// </summary>
		private Dictionary<string,NSNetService> net_nodes = new Dictionary<string,NSNetService>();
		public string	myname;
		public int myport;
		string service_description(NSNetService sv)
		{
			string ret = "name=" + sv.Name +  " port=" + sv.Port +
				" desc=" + sv.Description;
			return ret;
		}
		private NetDelegate			_netDel;
		public string	stash_group = "dummy";
		private NSNetService			_ns;
		/// <summary>
		/// Set to false when unpublish starts and true once the service has stopped, or at once if
		/// nothing was published; callers can poll it.
		/// </summary>
		public bool unpublish_complete = false;
		public string	svc_name = "_mida._tcp";
		public	static	void imsg(string format,params object[] args)
		{
			Log.imsg("{0}",string.Format(format,args));
		}
		private	static	EventHandler<NSNetServiceErrorEventArgs> acr;
		public event NetEventHandler BonjourChanged;
		public XBonjour(string svc_name)
		{
			if (svc_name != null) {
				// A name of "mida" gives "_mida._tcp"; a null keeps the default.
				this.svc_name = "_"+svc_name + "._tcp";
			}
			imsg("StashGroup = {0}",stash_group);
		}
		public	void browse()
		{
			browser = new NSNetServiceBrowser();
			browser.FoundService += (object	sender , NSNetServiceEventArgs e) => {
				imsg("Bonjour service added:{0}", e.Service.Name);

				e.Service.AddressResolved += (object service, EventArgs e1) => {
					NSNetService ns = service as NSNetService;
					if (ns == null) {
						return;
					}

					// Dictionary.Add throws on a duplicate key, so the old entry is removed first.
					if (net_nodes.ContainsKey(ns.Name)) {
						net_nodes.Remove(ns.Name);
					}
					net_nodes.Add(ns.Name,ns);
					// Fires before the address check, so a service with no addresses still counts
					// as added.
					if (BonjourChanged != null) {
						BonjourChanged(this,new NetEvent(ns.Name,"added"));
					}

					if (ns.Addresses.Length == 0) {
						return;
					}
					// Only the first address is read, and only for the log line.
					IPAddress hostIP = ToIP(ns.Addresses[0]);
					// Process the service
					imsg("Service Resolved:{0} host={1} port={2} addr={3}", ns.Name, ns.HostName, ns.Port, hostIP);
				};

				e.Service.Resolve(100);

			};

			browser.ServiceRemoved += (object sender, NSNetServiceEventArgs e) => {
				imsg("Service Removed {0}", e.Service.Name);

				// Remove returns false, and does not throw, for a name that was never resolved.
				net_nodes.Remove(e.Service.Name);
				if (BonjourChanged != null) {
					BonjourChanged(this,new NetEvent(e.Service.Name,"removed"));
				}
			};

			browser.NotSearched += (object sender, NSNetServiceErrorEventArgs e) => {
				Log.imsg("NOT SEARCHED?? " + e.ToString());
			};

			browser.SearchForServices(svc_name,"local.");
		}

		// Convert the NSData to an IPAddress
		static IPAddress ToIP (NSData data)
		{
			byte[] dataBytes = null;
			using (var s = new MemoryStream ()) {
				data.AsStream().CopyTo (s);
				dataBytes = s.ToArray ();
			}
			// The NSData holds a BSD sockaddr; bytes 0 and 1 (length and family) are skipped so
			// the SocketAddress keeps its own family, while the port and IPv4 address bytes are
			// copied from index 2 on.
			SocketAddress socketAddress = new SocketAddress(System.Net.Sockets.AddressFamily.InterNetwork, dataBytes.Length);
			for (int i=2; i<dataBytes.Length; i++) {
				socketAddress[i] = dataBytes[i];
			}
			IPEndPoint endpoint = new IPEndPoint(IPAddress.Any, 0);
			IPAddress hostIP = (endpoint.Create(socketAddress) as IPEndPoint).Address;
			return hostIP;
		}
		public	void	publish(string myname,int myport)
		{
			this.myname = myname;
			this.myport = myport;
			// begin announcing our service to the world
			_ns = new NSNetService("",svc_name,myname,myport);
			// NetDelegate only logs whether publishing succeeded or failed.
			_netDel = new NetDelegate();
			_ns.Delegate	= _netDel;
			_ns.Publish();

		}


		class	NetDelegate : NSNetServiceDelegate
		{
			public NetDelegate () { }
			public override void Published (NSNetService sender)
			{
				imsg("published {0}",sender.Name);
			}

			public override void PublishFailure (NSNetService sender, NSDictionary errors)
			{
				imsg("publish failure {0}",sender.Name);
			}
		}
		public	void	unpublish()
		{
			unpublish_complete = false;
			if (_ns == null) {
				unpublish_complete = true;
				return;
			}
			// The handler is attached before Stop so the completion is not missed; clearing _ns
			// afterward makes a second unpublish report completion at once.
			_ns.Stopped += (object o, EventArgs e) =>
			{
				imsg("Bonjour stopped");
				unpublish_complete = true;
			}
			;
			_ns.Stop();
			_ns = null;
		}
		public List<NetNode> nodes_active()
		{
			List<NetNode> ret = new List<NetNode>();
			foreach (string k in net_nodes.Keys) {
				NSNetService	n = net_nodes[k];
				// Skips the entry matching the name this instance published.
				if (n.Name == myname) { continue; }
				imsg("Service Found:{0} host={1} port={2} addr=??", n.Name, n.HostName, n.Port);
				ret.Add(new NetNode(n.Name,n.HostName,(int)n.Port));
			}
			return ret;
		}
	}
}
