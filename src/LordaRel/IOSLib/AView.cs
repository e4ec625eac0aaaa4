using System.Runtime.InteropServices;  // required for GCHandle
using OBLADOR;

using OpenTK;
using OpenTK.Platform.iPhoneOS;  // use for tight superview binding
using OpenGLES;

using Foundation;
using CoreGraphics;  // CGRect
using UIKit;


// --- temporarily copied here

namespace LordaRel.IOSLib
{
	public class AView : UIView {

		public AView () : base() {
		}

		public override void TouchesBegan (NSSet touches, UIEvent evt) {
			// iOS 9 problem here, breaks crucial calipers function even with handling on MultiTouchView

			Log.imsg("AView TouchesBegan");

			base.TouchesBegan (touches, evt);
		}

    /// <summary>
    /// Logs which view receives each touch and returns the base result unchanged.
    /// </summary>
    public override UIView HitTest(CGPoint point, UIEvent uievent) {
			UIView result = base.HitTest(point, uievent);
			if (result != null) {
        Log.imsg("HITTEST={0}", result.GetType().ToString());
			}else{
        Log.imsg("HITTEST=NULL");
			}
			return result;
    }

	}
}
