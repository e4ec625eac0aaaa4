// Stand-in for UIKit's UIImageView (iOS): a view that holds an image (not drawn); sized to the image when made from one.
using System;
using CoreGraphics;

namespace UIKit
{
	public partial class UIImageView : UIView
	{
		public UIImageView () { UserInteractionEnabled = false; }
		public UIImageView (CGRect frame) : base (frame) { UserInteractionEnabled = false; }
		public UIImageView (IntPtr handle) : base (handle) { UserInteractionEnabled = false; }
		public UIImageView (UIImage image) : this (image != null ? new CGRect (CGPoint.Empty, image.Size) : CGRect.Empty) { Image = image; }

		public virtual UIImage Image { get; set; }

		public override string host_describe ()
		{
			return Image == null ? "" : string.Format (System.Globalization.CultureInfo.InvariantCulture, "[image {0:0.#}x{1:0.#}]", (double)Image.Size.Width, (double)Image.Size.Height);
		}
	}
}
