// Stand-in for MessageUI's MFMailComposeViewController (iOS): a mail composer whose Send writes the mail into the app container's Library/Outbox/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CoreGraphics;
using Foundation;
using UIKit;

namespace MessageUI
{
	public partial class MFMailComposeViewController : UIViewController
	{
		string subject = "";
		string[] recipients = new string[0];
		List<Tuple<NSData, string, string>> attachments = new List<Tuple<NSData, string, string>>();

		public event EventHandler<MFComposeResultEventArgs> Finished;

		// The outbox below takes every mail, so a mail can always be sent.
		public static bool CanSendMail { get { return true; } }

		public void SetSubject(string subject)
		{
			this.subject = subject;
		}

		public void SetToRecipients(string[] recipients)
		{
			this.recipients = recipients;
		}

		public void AddAttachmentData(NSData attachment, string mimeType, string fileName)
		{
			attachments.Add(Tuple.Create(attachment, mimeType, fileName));
		}

		// The composer: Cancel and Send above the recipients, the subject and the attachments.
		public override void ViewDidLoad()
		{
			base.ViewDidLoad();
			var w = View.Bounds.Width;
			View.BackgroundColor = UIColor.White;
			add_button("Cancel", new CGRect(8, 20, 80, 44), UIViewAutoresizing.None, MFMailComposeResult.Cancelled);
			add_button("Send", new CGRect(w - 88, 20, 80, 44), UIViewAutoresizing.FlexibleLeftMargin, MFMailComposeResult.Sent);
			var lines = new List<string> { "To: " + string.Join(", ", recipients), "Subject: " + subject };
			foreach (var a in attachments)
				lines.Add(a.Item3 + " (" + a.Item1.Length + " bytes)");
			for (int i = 0; i < lines.Count; i++) {
				var label = new UILabel(new CGRect(8, 72 + i * 32, w - 16, 32));
				label.AutoresizingMask = UIViewAutoresizing.FlexibleWidth;
				label.Text = lines[i];
				View.AddSubview(label);
			}
		}

		void add_button(string title, CGRect frame, UIViewAutoresizing resizing, MFMailComposeResult result)
		{
			var button = new UIButton(frame);
			button.AutoresizingMask = resizing;
			button.SetTitle(title, UIControlState.Normal);
			button.TouchUpInside += (s, e) => {
				if (result == MFMailComposeResult.Sent)
					send();
				Finished?.Invoke(this, new MFComposeResultEventArgs(this, result));
			};
			View.AddSubview(button);
		}

		// The mail as a MIME message, one file a mail, in <container>/Library/Outbox/.
		void send()
		{
			var boundary = "=_" + Guid.NewGuid().ToString("N");
			var sb = new StringBuilder();
			sb.Append("To: " + string.Join(", ", recipients) + "\r\n");
			sb.Append("Subject: " + subject + "\r\n");
			sb.Append("Date: " + DateTime.UtcNow.ToString("r") + "\r\n");
			sb.Append("MIME-Version: 1.0\r\n");
			sb.Append("Content-Type: multipart/mixed; boundary=\"" + boundary + "\"\r\n");
			foreach (var a in attachments) {
				sb.Append("\r\n--" + boundary + "\r\n");
				sb.Append("Content-Type: " + a.Item2 + "; name=\"" + a.Item3 + "\"\r\n");
				sb.Append("Content-Disposition: attachment; filename=\"" + a.Item3 + "\"\r\n");
				sb.Append("Content-Transfer-Encoding: base64\r\n\r\n");
				var bytes = new MemoryStream();
				a.Item1.AsStream().CopyTo(bytes);
				sb.Append(Convert.ToBase64String(bytes.ToArray(), Base64FormattingOptions.InsertLineBreaks) + "\r\n");
			}
			sb.Append("\r\n--" + boundary + "--\r\n");
			var outbox = Path.Combine(iOSHost.Container.library, "Outbox");
			Directory.CreateDirectory(outbox);
			File.WriteAllText(Path.Combine(outbox, DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff") + ".eml"), sb.ToString());
		}
	}
}
