/*
 * Holds developer tools reached from the edge swipe. A picker either flips the persisted fullApp
 * flag, saves it and aborts the process so the next launch starts in the other mode, or mails the
 * log file. snapshot copies the current GL renderbuffer into a UIImage.
 */
using UIKit;
using CoreGraphics;
using OBLADOR;
using MessageUI;
using Foundation;
using OpenTK.Graphics.ES20;

namespace LordaRel.IOSLib {
	public class Facilities
	{

		public static void DevMenu(UIViewController vc) {
			Dlg.Pick(vc.View, "Debug", new[]{"Dev Only", "send log", "Full App"}, (val) => {
				var appDelegate = MainSpace.AppDelegate.instance;
				Log.imsg("VAL={0}", val);
				// Option 0 acts only while fullApp is true and option 2 only while it is false, so
				// picking the mode already active does nothing.
				if (val == 0 && appDelegate.persisted.fullApp) {
					MainSpace.AppDelegate.instance.persisted.fullApp = false;
					MainSpace.AppDelegate.instance.state_persist();
					// The state is persisted and the log flushed before the 200 ms timer aborts
					// the process, so the new flag and these log lines reach storage first.
					Log.imsg("Aborting in 200ms");
					Log.flush();
					Dispatch.Timer(XThread.Abort, ms: 200);
				}
				if (val == 1) {
					Log.imsg("Sendlog");
					SendLog(vc);
				}
				if (val == 2 && !appDelegate.persisted.fullApp) {
					MainSpace.AppDelegate.instance.persisted.fullApp = true;
					MainSpace.AppDelegate.instance.state_persist();
					Log.imsg("Aborting in 200ms");
					Log.flush();
					Dispatch.Timer(XThread.Abort, ms: 200);
				}
			});
		}

		static MFMailComposeViewController email_vc;

		private static void SendLog(UIViewController vc) {
			var fname = OBLADOR.Log.log_path ();
			NSData data = null;
			// The log is read on the pool callback cb1, and cb2 then builds the mail from the data
			// that cb1 assigned. If the device cannot send mail, cb2 returns and the data is
			// dropped without notice.
			Dispatch.Pool(cb1: (bg) => {
				data = NSData.FromArray(Log.read_all());
			}, 
			cb2: (fg) => {
				if (!MFMailComposeViewController.CanSendMail)
					return;
				email_vc = new MFMailComposeViewController ();
				email_vc.SetToRecipients(new[]{"devlog@mail.example"});
				email_vc.SetSubject(string.Format("imsg filesize={0}", data.Length));
				email_vc.AddAttachmentData (data, Mime.content_type(fname), Lib.fileonly(fname));
				email_vc.Finished += (object s, MFComposeResultEventArgs args) => {
					args.Controller.DismissViewController (true, null);
				};
				vc.PresentViewController (email_vc, true, null);
			});
		}

		/// <summary>
		/// The buffer is reused between snapshots and only grows, so a smaller renderbuffer later
		/// reuses the larger array.
		/// </summary>
		static byte[] data = null;

		public static UIImage snapshot(UIView eaglview)
		{
			int width;
			int height;
			GL.GetRenderbufferParameter(RenderbufferTarget.Renderbuffer, RenderbufferParameterName.RenderbufferWidth, out width);
			GL.GetRenderbufferParameter(RenderbufferTarget.Renderbuffer, RenderbufferParameterName.RenderbufferHeight, out height);
			int x = 0;
			int y = 0;
			int backingWidth = width;
			int backingHeight = height;
			// Each pixel takes four RGBA bytes, so a 750x1334 renderbuffer needs 4,002,000 bytes.
			int dataLength = backingWidth * backingHeight * 4;
			if (data == null || data.Length < dataLength) {
				data = new byte[dataLength];
			}

			GL.PixelStore(PixelStoreParameter.PackAlignment, 4);

			GL.ReadPixels(x, y, backingWidth, backingHeight, OpenTK.Graphics.ES20.PixelFormat.Rgba, PixelType.UnsignedByte, data);

			var provider = new CGDataProvider(data, 0, dataLength);
			var colorSpaceRef = CGColorSpace.CreateDeviceRGB();
			var imageRef = new CGImage(backingWidth, backingHeight, 8, 32, backingWidth * 4, colorSpaceRef, CGBitmapFlags.ByteOrder32Big | CGBitmapFlags.PremultipliedLast, provider, null, true, CGColorRenderingIntent.Default);

			int sendWidth;
			int sendHeight;
			float ctxScale = (float)eaglview.ContentScaleFactor;
			// The image context is sized in points at the view's scale, so a 750-pixel-wide buffer
			// at scale 2 becomes a 375-point context that still holds 750 pixels.
			sendWidth = (int)(backingWidth / ctxScale);
			sendHeight = (int)(backingHeight / ctxScale);
			UIGraphics.BeginImageContextWithOptions(new CoreGraphics.CGSize(sendWidth, sendHeight), false, ctxScale);
			var ctx = UIGraphics.GetCurrentContext();
			// Copy replaces the destination pixels, so the premultiplied alpha from GL is stored
			// as read and not blended over the context.
			ctx.SetBlendMode(CGBlendMode.Copy);
			ctx.DrawImage(new CGRect(0, 0, sendWidth, sendHeight), imageRef);
			UIImage res = UIGraphics.GetImageFromCurrentImageContext();

			UIGraphics.EndImageContext();
			return res;
		}
	}
}
