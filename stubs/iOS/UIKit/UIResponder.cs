// Stand-in for UIKit's UIResponder (iOS): the responder chain, touch handlers and the first responder.
using System;
using Foundation;

namespace UIKit
{
	public partial class UIResponder : NSObject
	{
		static UIResponder first_responder;

		public UIResponder () { }
		public UIResponder (IntPtr handle) : base (handle) { }

		public virtual UIResponder NextResponder { get { return null; } }

		public virtual bool CanBecomeFirstResponder { get { return false; } }
		public virtual bool IsFirstResponder { get { return first_responder == this; } }
		public static UIResponder host_first_responder { get { return first_responder; } }

		public virtual bool BecomeFirstResponder ()
		{
			if (first_responder == this)
				return true;
			if (!CanBecomeFirstResponder)
				return false;
			if (first_responder != null && !first_responder.ResignFirstResponder ())
				return false;
			first_responder = this;
			return true;
		}

		public virtual bool ResignFirstResponder ()
		{
			if (first_responder == this)
				first_responder = null;
			return true;
		}

		// the host's `type TEXT` goes to the first responder; text inputs override this
		public virtual void host_type (string text) { }

		public virtual void TouchesBegan (NSSet touches, UIEvent evt) { NextResponder?.TouchesBegan (touches, evt); }
		public virtual void TouchesMoved (NSSet touches, UIEvent evt) { NextResponder?.TouchesMoved (touches, evt); }
		public virtual void TouchesEnded (NSSet touches, UIEvent evt) { NextResponder?.TouchesEnded (touches, evt); }
		public virtual void TouchesCancelled (NSSet touches, UIEvent evt) { NextResponder?.TouchesCancelled (touches, evt); }
	}
}
