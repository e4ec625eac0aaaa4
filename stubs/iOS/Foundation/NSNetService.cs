// Stand-in for Foundation's Bonjour classes (iOS): services published in this process are found by browsers in it, on this machine's loopback.
using System;
using System.Collections.Generic;
using System.Linq;
using iOSHost;

namespace Foundation
{
	public partial class NSNetServiceEventArgs : EventArgs
	{
		public NSNetServiceEventArgs (NSNetService service, bool moreComing) { Service = service; MoreComing = moreComing; }
		public NSNetService Service { get; private set; }
		public bool MoreComing { get; private set; }
	}

	public partial class NSNetServiceErrorEventArgs : EventArgs
	{
		public NSNetServiceErrorEventArgs (NSDictionary errors) { Errors = errors; }
		public NSDictionary Errors { get; private set; }
		public override string ToString () { return "NSNetServiceErrorEventArgs"; }
	}

	public partial class NSNetServiceDelegate : NSObject
	{
		public virtual void Published (NSNetService sender) { }
		public virtual void PublishFailure (NSNetService sender, NSDictionary errors) { }
	}

	public partial class NSNetService : NSObject
	{
		internal static readonly List<NSNetService> host_published = new List<NSNetService> ();

		public NSNetService (string domain, string type, string name, int port)
		{
			Domain = string.IsNullOrEmpty (domain) ? "local." : domain;
			Type = type;
			Name = string.IsNullOrEmpty (name) ? Environment.MachineName : name;
			Port = port;
		}

		public string Domain { get; private set; }
		public string Type { get; private set; }
		public string Name { get; private set; }
		public nint Port { get; private set; }
		public string HostName { get; private set; }
		public NSData[] Addresses { get; private set; } = new NSData[0];
		public NSNetServiceDelegate Delegate { get; set; }
		public override string Description { get { return Name + "." + Type + Domain; } }

		public event EventHandler AddressResolved;
		public event EventHandler Stopped;

		public void Publish ()
		{
			lock (host_published)
				host_published.Add (this);
			MainLoop.post (() => {
				Delegate?.Published (this);
				NSNetServiceBrowser.host_found (this);
			});
		}

		public void Stop ()
		{
			bool was;
			lock (host_published)
				was = host_published.Remove (this);
			MainLoop.post (() => {
				if (was)
					NSNetServiceBrowser.host_removed (this);
				Stopped?.Invoke (this, EventArgs.Empty);
			});
		}

		// the address: this machine's loopback, as a sockaddr_in
		public void Resolve (double timeout)
		{
			MainLoop.post (() => {
				HostName = Environment.MachineName + ".local.";
				var a = new byte[16];
				a [0] = 16;
				a [1] = 2;
				a [2] = (byte)((int)Port >> 8);
				a [3] = (byte)Port;
				a [4] = 127;
				a [7] = 1;
				Addresses = new [] { NSData.FromArray (a) };
				AddressResolved?.Invoke (this, EventArgs.Empty);
			});
		}
	}

	public partial class NSNetServiceBrowser : NSObject
	{
		static readonly List<NSNetServiceBrowser> searching = new List<NSNetServiceBrowser> ();
		string type;

		public event EventHandler<NSNetServiceEventArgs> FoundService;
		public event EventHandler<NSNetServiceEventArgs> ServiceRemoved;
		public event EventHandler<NSNetServiceErrorEventArgs> NotSearched;

		public void SearchForServices (string type, string domain)
		{
			this.type = type;
			searching.Add (this);
			NSNetService[] now;
			lock (NSNetService.host_published)
				now = NSNetService.host_published.ToArray ();
			MainLoop.post (() => {
				foreach (var s in now.Where (s => s.Type == type))
					FoundService?.Invoke (this, new NSNetServiceEventArgs (copy (s), false));
			});
		}

		public void Stop () { searching.Remove (this); }

		// each browser gets its own object for a found service, as on the device
		static NSNetService copy (NSNetService s) { return new NSNetService (s.Domain, s.Type, s.Name, (int)s.Port); }

		internal static void host_found (NSNetService s)
		{
			foreach (var b in searching.ToArray ().Where (b => b.type == s.Type))
				b.FoundService?.Invoke (b, new NSNetServiceEventArgs (copy (s), false));
		}

		internal static void host_removed (NSNetService s)
		{
			foreach (var b in searching.ToArray ().Where (b => b.type == s.Type))
				b.ServiceRemoved?.Invoke (b, new NSNetServiceEventArgs (copy (s), false));
		}
	}
}
