// Stand-in for MessageUI's MFComposeResultEventArgs and MFMailComposeResult (iOS): how a mail composer finished.
using System;

namespace MessageUI
{
	public enum MFMailComposeResult : long { Cancelled, Saved, Sent, Failed }

	public partial class MFComposeResultEventArgs : EventArgs
	{
		public MFComposeResultEventArgs(MFMailComposeViewController controller, MFMailComposeResult result)
		{
			Controller = controller;
			Result = result;
		}

		public MFMailComposeViewController Controller { get; private set; }
		public MFMailComposeResult Result { get; private set; }
	}
}
