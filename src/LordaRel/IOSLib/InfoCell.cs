/*
 * A non-interactive cell that shows one line of centered 12-point text over a rounded light-blue
 * panel, obtained through GetCell and filled through update.
 */
using Foundation;
using UIKit;

namespace LordaRel.IOSLib
{
	public class InfoCell : UITableViewCell
	{
		private UILabel text;
			
		public InfoCell() : base (UITableViewCellStyle.Subtitle, "InfoCell")
		{
			UserInteractionEnabled = false;
			CoreGraphics.CGRect bounds = this.ContentView.Bounds;
			UIView back = new UIView(new CoreGraphics.CGRect(3, 3, bounds.Width-3, bounds.Height-3));
			back.BackgroundColor =UIColor.FromRGBA(155,187,255,255);
			back.Layer.CornerRadius = 6;
			BackgroundView = back;

			UILabel label = new UILabel(new CoreGraphics.CGRect(3,  2, bounds.Width-3, bounds.Height-3));
			label.AutoresizingMask = UIViewAutoresizing.FlexibleWidth;
			label.Font = UIFont.SystemFontOfSize(12);
			label.TextAlignment = UITextAlignment.Center;


			// The label goes onto the cell itself, not its content view, and widens with the cell
			// through its autoresizing mask.
			AddSubview(label);
			text = label;
		}

		public static InfoCell GetCell(UITableView tv)
		{
			InfoCell cell = tv.DequeueReusableCell("InfoCell") as InfoCell;
			if(cell != null)
			{
				return cell;
			}
			return new InfoCell();
		}

		public InfoCell update(string label, string type)
		{
			text.Text = label;
			return  this;
		}
		public override void LayoutSubviews()
		{
			base.LayoutSubviews();
			CoreGraphics.CGRect bounds = this.ContentView.Bounds;
			// Insets the panel 6 points on each side and 10 at top and bottom: a 320x44 content
			// view gives a 308x24 panel at (6,10).
			BackgroundView.Frame = new CoreGraphics.CGRect(6, 10, bounds.Width-12, bounds.Height-20);
		}
	}
}
