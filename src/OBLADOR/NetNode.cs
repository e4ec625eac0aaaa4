namespace OBLADOR
{
	/// <summary>
	/// A peer found on the network: its service name, host and port.
	/// </summary>
	public class NetNode
	{
		public string name;
		public string host;
		public int port;

		public NetNode (string name, string host, int port)
		{
			this.name = name;
			this.host = host;
			this.port = port;
		}
	}
}
