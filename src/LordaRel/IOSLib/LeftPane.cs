/*
 * View controller loaded from the "LeftPane" interface file. Its overrides only pass through to
 * the base class.
 */
using Foundation;
using UIKit;

namespace LordaRel.IOSLib
{
    [Register("LeftPane")]
    public class LeftPane : UIViewController
    {
        public LeftPane() : base("LeftPane", null)
        {
        }

        public override void DidReceiveMemoryWarning()
        {
            base.DidReceiveMemoryWarning();
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
        }

        void ReleaseDesignerOutlets()
        {
        }
    }
}
