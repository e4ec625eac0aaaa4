// Stand-in for UIKit's UITableViewCell (iOS): a row's content view, text and detail labels, image, accessory, background, selection and reuse identifier.
using System;
using System.Collections.Generic;
using CoreGraphics;

namespace UIKit
{
	public enum UITableViewCellStyle : long { Default, Value1, Value2, Subtitle }
	public enum UITableViewCellAccessory : long { None, DisclosureIndicator, DetailDisclosureButton, Checkmark, DetailButton }
	public enum UITableViewCellSelectionStyle : long { None, Blue, Gray, Default }
	public enum UITableViewCellSeparatorStyle : long { None, SingleLine, SingleLineEtched }

	public partial class UITableViewCell : UIView
	{
		readonly UITableViewCellStyle style;
		UILabel text_label, detail_label;
		UIImageView image_view;
		UIView accessory_view, background_view;

		public UITableViewCell () : this (UITableViewCellStyle.Default, null) { }

		public UITableViewCell (UITableViewCellStyle style, string reuseIdentifier) : base (new CGRect (0, 0, 320, 44))
		{
			this.style = style;
			ReuseIdentifier = reuseIdentifier;
			ContentView = new UIView (Bounds);
			AddSubview (ContentView);
		}

		public string ReuseIdentifier { get; private set; }
		public UIView ContentView { get; private set; }
		public virtual UITableViewCellAccessory Accessory { get; set; }
		public virtual UITableViewCellSelectionStyle SelectionStyle { get; set; } = UITableViewCellSelectionStyle.Blue;
		public virtual UIView SelectedBackgroundView { get; set; }
		public virtual bool Selected { get; set; }

		// the labels and the image view are made when first asked for; the default style has no detail label
		public UILabel TextLabel { get { return text_label ?? (text_label = host_add (new UILabel ())); } }
		public UILabel DetailTextLabel {
			get {
				if (detail_label == null && style != UITableViewCellStyle.Default)
					detail_label = host_add (new UILabel { Font = UIFont.SystemFontOfSize (12), TextColor = UIColor.Gray });
				return detail_label;
			}
		}
		public UIImageView ImageView { get { return image_view ?? (image_view = host_add (new UIImageView ())); } }

		T host_add<T> (T v) where T : UIView
		{
			ContentView.AddSubview (v);
			SetNeedsLayout ();
			return v;
		}

		public virtual UIView AccessoryView {
			get { return accessory_view; }
			set {
				accessory_view?.RemoveFromSuperview ();
				accessory_view = value;
				if (value != null)
					AddSubview (value);
				SetNeedsLayout ();
			}
		}

		public virtual UIView BackgroundView {
			get { return background_view; }
			set {
				background_view?.RemoveFromSuperview ();
				background_view = value;
				if (value != null)
					InsertSubview (value, 0);
				SetNeedsLayout ();
			}
		}

		// content on the left, the accessory on the right; the labels beside the image, the detail under the text
		public override void LayoutSubviews ()
		{
			var b = Bounds;
			nfloat acc = accessory_view != null ? accessory_view.Frame.Width + 15 : Accessory != UITableViewCellAccessory.None ? 33 : 0;
			ContentView.Frame = new CGRect (0, 0, b.Width - acc, b.Height);
			if (background_view != null)
				background_view.Frame = b;
			if (accessory_view != null) {
				var f = accessory_view.Frame;
				accessory_view.Frame = new CGRect (b.Width - 15 - f.Width, (b.Height - f.Height) / 2, f.Width, f.Height);
			}
			nfloat x = 15, w = ContentView.Bounds.Width;
			if (image_view != null && image_view.Image != null) {
				var s = image_view.Image.Size;
				nfloat ih = (nfloat)Math.Min ((double)s.Height, (double)b.Height);
				image_view.Frame = new CGRect (15, (b.Height - ih) / 2, s.Width, ih);
				x = 15 + s.Width + 15;
			}
			bool two = detail_label != null && !string.IsNullOrEmpty (detail_label.Text);
			if (text_label != null)
				text_label.Frame = two ? new CGRect (x, b.Height / 2 - 20, w - x - 15, 20) : new CGRect (x, 0, w - x - 15, b.Height);
			if (detail_label != null)
				detail_label.Frame = two ? new CGRect (x, b.Height / 2, w - x - 15, 16) : CGRect.Empty;
		}

		public override string host_describe ()
		{
			var s = new List<string> ();
			if (Accessory != UITableViewCellAccessory.None && accessory_view == null)
				s.Add ("accessory=" + Accessory);
			if (Selected)
				s.Add ("selected");
			return string.Join (" ", s);
		}
	}
}
