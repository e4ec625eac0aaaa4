/*
 * Settings cell types that share one pattern. GetCell dequeues by a string key or builds a new
 * cell, and update fills the labels and stores an optional callback. LayoutSubviews places a
 * custom control against the width of the view two levels above it, and RowSelected runs the
 * stored callback when one is set. Of these types, only ActionCell is reached through
 * SettingsLib.RowSelectApply; the others need a direct call or react through their own control.
 * SplitCell, NoSelectCell and an updated InstrumentCell ignore touches.
 */
using System;

using Foundation;
using UIKit;

namespace LordaRel.IOSLib
{
	/// <summary>
	/// A decorative, non-interactive row that shows a stretched image over a faint red tint.
	/// </summary>
	public class SplitCell : UITableViewCell
	{
		public UITableView tv;

		public SplitCell() : base (UITableViewCellStyle.Subtitle, "SplitCell")
		{
		}

		/// <summary>
		/// All setup happens only when a new cell is built; a dequeued cell is returned as it is
		/// and still carries the image and table from its creation.
		/// </summary>
		public static SplitCell GetCell(UITableView tv)
		{
			SplitCell cell = tv.DequeueReusableCell("SplitCell") as SplitCell;
			if(cell != null)
			{
				return cell;
			}
			cell = new SplitCell();
			cell.UserInteractionEnabled = false;
			// The image starts at the content view's frame and then follows the cell's size
			// through the autoresizing mask.
			UIImageView image = new UIImageView(cell.ContentView.Frame);
			image.AutoresizingMask = UIViewAutoresizing.FlexibleWidth | UIViewAutoresizing.FlexibleHeight;
			// Insets of 10 on every side keep the image's edges fixed while its middle stretches
			// to the row size.
			image.Image = UIImage.FromFile ("heart.png").CreateResizableImage(new UIEdgeInsets(10,10,10,10));
			cell.AddSubview(image);
			cell.tv = tv;
			// The components are bytes, so the alpha is 25 of 255, about 10 percent.
			cell.BackgroundColor = UIColor.FromRGBA(255,0,0,25);
			return cell;
		}

		/// <summary>
		/// There is nothing to fill; it returns the cell for chaining like the other update
		/// methods.
		/// </summary>
		public SplitCell update()
		{
			return this;
		}

		public override void LayoutSubviews()
		{
			base.LayoutSubviews();
		}
	}

	/// <summary>
	/// Works like SelectCell, but touches are off from construction, so the table never selects it;
	/// RowSelected runs the callback only when called directly.
	/// </summary>
	public class NoSelectCell : UITableViewCell
	{
		private Action show_more_cb;
		private UILabel selectLabel;
			
		public NoSelectCell() : base (UITableViewCellStyle.Subtitle, "SelectCell")
		{
			selectLabel = new UILabel(new CoreGraphics.CGRect(0,7,30,30));
			selectLabel.TextColor = UIColor.FromRGBA(0,0,0,128);
			selectLabel.TextAlignment = UITextAlignment.Right;
			this.ContentView.Add(selectLabel);
			UserInteractionEnabled = false;
		}

		public static NoSelectCell GetCell(UITableView tv)
		{
			NoSelectCell cell = tv.DequeueReusableCell("NoSelectCell") as NoSelectCell;
			if(cell != null)
			{
				return cell;
			}
			return new NoSelectCell();
		}
		public static NoSelectCell cast(UITableViewCell cell)
		{
			return cell as NoSelectCell;
		}

		public NoSelectCell update(string label, string comment, string val, Action more_cb)
		{
			TextLabel.Text = label;
			DetailTextLabel.Text = comment;
			show_more_cb = more_cb;
			// The callback still turns on the disclosure arrow even though the row takes no taps.
			if(show_more_cb != null)
			{
				Accessory = UITableViewCellAccessory.DisclosureIndicator;
			}
			else
			{
				Accessory = UITableViewCellAccessory.None;
			}

			selectLabel.Text = val;

			return this;
		}

		public override void LayoutSubviews()
		{
			base.LayoutSubviews();
			CoreGraphics.CGRect frm = selectLabel.Frame;
			CoreGraphics.CGRect bounds = selectLabel.Superview.Superview.Bounds;
			selectLabel.Frame = new CoreGraphics.CGRect(0, frm.Top, bounds.Width-30, frm.Height);
		}

		public void RowSelected()
		{
			if(show_more_cb == null)
			{
				return;
			}
			show_more_cb();
		}
		
		public void update_value(string val)
		{
			selectLabel.Text = val;
		}
	}
	
	/// <summary>
	/// A cell with an editable single-line text field to the right of its labels.
	/// </summary>
	public class TextCell : UITableViewCell
	{
		private Action show_more_cb;
		private UITextField textField;
			
		public TextCell() : base (UITableViewCellStyle.Subtitle, "TextCell")
		{
			textField = new UITextField(new CoreGraphics.CGRect(0,7,30,30));
			textField.TextColor = UIColor.Black;
			textField.TextAlignment = UITextAlignment.Left;
			textField.BorderStyle = UITextBorderStyle.None;
			textField.BackgroundColor = UIColor.White;
			this.ContentView.Add(textField);
		}

		public static TextCell GetCell(UITableView tv)
		{
			TextCell cell = tv.DequeueReusableCell("TextCell") as TextCell;
			if(cell != null)
			{
				return cell;
			}
			return new TextCell();
		}

		public TextCell update(string label, string comment, string val, Action more_cb)
		{
			TextLabel.Text = label;
			DetailTextLabel.Text = comment;
			// more_cb is stored for RowSelected but, unlike in SelectCell, it does not change the
			// accessory.
			show_more_cb = more_cb;
			textField.Text = val;
			return this;
		}

		public override void LayoutSubviews()
		{
			base.LayoutSubviews();
			CoreGraphics.CGRect frm = textField.Frame;
			CoreGraphics.CGRect bounds = textField.Superview.Superview.Bounds;
			// The field begins at x 150 and ends 30 points from the right edge, so a width of 320
			// gives a field 140 wide; the height stays at the 30 set in the constructor.
			textField.Frame = new CoreGraphics.CGRect(150, frm.Top, bounds.Width-30-150, frm.Height);
		}

		public void RowSelected()
		{
			if(show_more_cb == null)
			{
				return;
			}
			show_more_cb();
		}
		
		public void update_value(string val)
		{
			textField.Text = val;
		}
	}
	
	/// <summary>
	/// Uses the same layout as TextCell, with a multi-line text view in place of the field.
	/// </summary>
	public class CommentCell : UITableViewCell
	{
		private Action show_more_cb;
		private UITextView textField;
			
		public CommentCell() : base (UITableViewCellStyle.Subtitle, "CommentCell")
		{
			textField = new UITextView(new CoreGraphics.CGRect(0,7,30,30));
			textField.TextColor = UIColor.Black;
			textField.TextAlignment = UITextAlignment.Left;
			this.ContentView.Add(textField);
		}

		public static CommentCell GetCell(UITableView tv)
		{
			CommentCell cell = tv.DequeueReusableCell("CommentCell") as CommentCell;
			if(cell != null)
			{
				return cell;
			}
			return new CommentCell();
		}

		public CommentCell update(string label, string comment, string val, Action more_cb)
		{
			TextLabel.Text = label;
			DetailTextLabel.Text = comment;
			show_more_cb = more_cb;
			textField.Text = val;
			return this;
		}

		public override void LayoutSubviews()
		{
			base.LayoutSubviews();
			CoreGraphics.CGRect frm = textField.Frame;
			CoreGraphics.CGRect bounds = textField.Superview.Superview.Bounds;
			// The height carries over from the current frame, so the view stays 30 points tall
			// unless its frame is changed elsewhere.
			textField.Frame = new CoreGraphics.CGRect(150, frm.Top, bounds.Width-30-150, frm.Height);
		}

		public void RowSelected()
		{
			if(show_more_cb == null)
			{
				return;
			}
			show_more_cb();
		}
		
		public void update_value(string val)
		{
			textField.Text = val;
		}
	}
	
	/// <summary>
	/// A SelectCell variant that never highlights and never shows a disclosure arrow; its label
	/// moves with the row height through flexible top and bottom margins.
	/// </summary>
	public class CollapseCell : UITableViewCell
	{
		private Action show_more_cb;
		private UILabel selectLabel;
			
		public CollapseCell() : base (UITableViewCellStyle.Subtitle, "SelectCell")
		{
			selectLabel = new UILabel(new CoreGraphics.CGRect(0,7,30,30));
			selectLabel.AutoresizingMask = UIViewAutoresizing.FlexibleTopMargin | UIViewAutoresizing.FlexibleBottomMargin;
			selectLabel.TextColor = UIColor.FromRGBA(0,0,1,0.5f);
			selectLabel.TextAlignment = UITextAlignment.Right;
			this.ContentView.Add(selectLabel);
			SelectionStyle = UITableViewCellSelectionStyle.None;
		}

		public static CollapseCell GetCell(UITableView tv)
		{
			CollapseCell cell = tv.DequeueReusableCell("CollapseCell") as CollapseCell;
			if(cell != null)
			{
				return cell;
			}
			return new CollapseCell();
		}
		public static CollapseCell cast(UITableViewCell cell)
		{
			return cell as CollapseCell;
		}

		/// <summary>
		/// Accessory is cleared whatever more_cb is, so the callback only takes effect through
		/// RowSelected.
		/// </summary>
		public CollapseCell update(string label, string comment, string val, Action more_cb)
		{
			TextLabel.Text = label;
			DetailTextLabel.Text = comment;
			show_more_cb = more_cb;
			Accessory = UITableViewCellAccessory.None;
			selectLabel.Text = val;

			return this;
		}

		public override void LayoutSubviews()
		{
			base.LayoutSubviews();
			CoreGraphics.CGRect frm = selectLabel.Frame;
			CoreGraphics.CGRect bounds = selectLabel.Superview.Superview.Bounds;
			selectLabel.Frame = new CoreGraphics.CGRect(0, frm.Top, bounds.Width-30, frm.Height);
		}

		public void RowSelected()
		{
			if(show_more_cb == null)
			{
				return;
			}
			show_more_cb();
		}
		
		public void update_value(string val)
		{
			selectLabel.Text = val;
		}
	}
	
	/// <summary>
	/// A cell with a bordered, rounded button near the right edge and a fixed icon; tapping the
	/// button runs the same callback that RowSelected runs.
	/// </summary>
	public class ButtonCell : UITableViewCell
	{
		private Action show_more_cb;
		public UIButton button;

		public ButtonCell() : base (UITableViewCellStyle.Subtitle, "ButtonCell")
		{
			button = new UIButton(UIButtonType.System);
			button.Frame = new CoreGraphics.CGRect(0,7,100,30);
			button.AutoresizingMask = UIViewAutoresizing.FlexibleTopMargin | UIViewAutoresizing.FlexibleBottomMargin;
			button.Layer.BorderWidth = 1.0f;
			button.Layer.CornerRadius = 8;
			button.Layer.BorderColor = UIColor.LightGray.CGColor;
			button.Layer.MasksToBounds = true;
			// In the highlighted state an image becomes the background, and MasksToBounds clips it
			// to the rounded corners.
			button.SetBackgroundImage(UIImage.FromFile("grid256.png"), UIControlState.Highlighted);
			// Any scroll view directly inside the cell gets DelaysContentTouches turned off, so
			// the button reacts to a touch at once rather than after the scroll view's wait.
			foreach(UIView that in this.Subviews)
			{
				UIScrollView scrollView = that as UIScrollView;
				if(scrollView == null)
				{
					continue;
				}
				scrollView.DelaysContentTouches = false;
			}
			button.TouchUpInside += (o,e) =>
			{
				if(show_more_cb == null)
				{
					return;
				}
				show_more_cb();
			};
			SelectionStyle = UITableViewCellSelectionStyle.None;
			ContentView.Add(button);

			ImageView.Image = UIImage.FromFile("brain-32.png");
		}

		public static ButtonCell GetCell(UITableView tv)
		{
			ButtonCell cell = tv.DequeueReusableCell("ButtonCell") as ButtonCell;
			if(cell != null)
			{
				return cell;
			}
			return new ButtonCell();
		}
		public static ButtonCell cast(UITableViewCell cell)
		{
			return cell as ButtonCell;
		}

		public ButtonCell update(string label, string comment, string val, Action more_cb)
		{
			TextLabel.Text = label;
			DetailTextLabel.Text = comment;
			show_more_cb = more_cb;
			Accessory = UITableViewCellAccessory.None;
			button.SetTitle(val, UIControlState.Normal);

			return this;
		}

		public override void LayoutSubviews()
		{
			base.LayoutSubviews();
			CoreGraphics.CGRect frm = button.Frame;
			CoreGraphics.CGRect bounds = button.Superview.Superview.Bounds;
			// The button keeps its 100-point width and starts 120 points from the right edge, so
			// for a width of 320 it spans x 200 to 300.
			button.Frame = new CoreGraphics.CGRect(bounds.Width - 120, frm.Top, frm.Width, frm.Height);

			// This is reset on every layout pass so the icon stays 32 by 32 whatever the image
			// size.
			ImageView.Bounds = new CoreGraphics.CGRect (0,0,32,32);
		}

		public void RowSelected()
		{
			if(show_more_cb == null)
			{
				return;
			}
			show_more_cb();
		}
		
		/// <summary>
		/// Only the title changes; the callback stays as update set it.
		/// </summary>
		public void update_value(string val)
		{
			button.SetTitle(val, UIControlState.Normal);
		}
	}
	
	/// <summary>
	/// A plain row with a label and a subtitle whose action runs when SettingsLib.RowSelectApply
	/// passes a tap to it.
	/// </summary>
	public class ActionCell : UITableViewCell
	{
		private Action show_more_cb;

		public ActionCell() : base (UITableViewCellStyle.Subtitle, "ActionCell")
		{
		}

		public static ActionCell GetCell(UITableView tv)
		{
			ActionCell cell = tv.DequeueReusableCell("ActionCell") as ActionCell;
			if(cell != null)
			{
				return cell;
			}
			return new ActionCell();
		}
		public static ActionCell cast(UITableViewCell cell)
		{
			return cell as ActionCell;
		}

		public ActionCell update(string label, string comment, string val, Action more_cb)
		{
			TextLabel.Text = label;
			DetailTextLabel.Text = comment;
			show_more_cb = more_cb;
			Accessory = UITableViewCellAccessory.None;

			return this;
		}

		public override void LayoutSubviews()
		{
			base.LayoutSubviews();
		}

		/// <summary>
		/// A null callback makes the tap do nothing.
		/// </summary>
		public void RowSelected()
		{
			if(show_more_cb == null)
			{
				return;
			}
			show_more_cb();
		}
		
		public void update_value(string val)
		{
		}
	}
	
	/// <summary>
	/// A row that shows a single bold 18-point line, taken from the label argument, across the
	/// content width.
	/// </summary>
	public class InstrumentCell : UITableViewCell
	{
		private UILabel instrLabel;
		private Action show_more_cb;
			
		public InstrumentCell() : base (UITableViewCellStyle.Subtitle, "InstrumentCell")
		{
			instrLabel = new UILabel(new CoreGraphics.CGRect(0,7,30,30));
			instrLabel.AutoresizingMask = UIViewAutoresizing.FlexibleTopMargin | UIViewAutoresizing.FlexibleBottomMargin;
			// The subtitle colour is copied once, when the cell is built.
			instrLabel.TextColor = DetailTextLabel.TextColor;
			instrLabel.Font = UIFont.BoldSystemFontOfSize(18);
			instrLabel.TextAlignment = UITextAlignment.Right;
			this.ContentView.Add(instrLabel);
		}

		public static InstrumentCell GetCell(UITableView tv)
		{
			InstrumentCell cell = tv.DequeueReusableCell("InstrumentCell") as InstrumentCell;
			if(cell != null)
			{
				return cell;
			}
			return new InstrumentCell();
		}
		public static InstrumentCell cast(UITableViewCell cell)
		{
			return cell as InstrumentCell;
		}

		/// <summary>
		/// The label goes into instrLabel, and TextLabel and DetailTextLabel are left untouched.
		/// Turning touches off here keeps the cell untouchable after its first update.
		/// </summary>
		public InstrumentCell update(string label, string comment, string val, Action more_cb)
		{
			instrLabel.Text = label;
			show_more_cb = more_cb;
			Accessory = UITableViewCellAccessory.None;
			UserInteractionEnabled = false;

			return this;
		}

		public override void LayoutSubviews()
		{
			base.LayoutSubviews();
			CoreGraphics.CGRect bounds = this.ContentView.Bounds;
			// The label fills the content view less 6 points on each side, at full height.
			instrLabel.Frame = new CoreGraphics.CGRect(6, 0, bounds.Width - 12, bounds.Height);
		}

		public void RowSelected()
		{
			if(show_more_cb == null)
			{
				return;
			}
			show_more_cb();
		}
		
		public void update_value(string val)
		{
		}
	}
}
