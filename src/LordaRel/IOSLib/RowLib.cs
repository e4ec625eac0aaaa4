/*
 * Defines two reusable table cells that hold their own buttons and pass taps to callbacks set by
 * update. GetCell reuses a dequeued cell or builds a new one. update then rebinds the title, tag
 * and callbacks, so a reused cell does not fire the previous row's actions. LayoutSubviews
 * re-centres the buttons vertically on each layout. A tapped button briefly shows a darker
 * background image, using MTimer.
 */
using System;
using System.Drawing;


using UIKit;
using Foundation;
using CoreGraphics;

namespace LordaRel.IOSLib {
public class RowLib {
	public RowLib() {
	}
}

public class ActivityCell : UITableViewCell { 

	Action<int> activity_cb;
	Action info_cb;

	UIButton activityButton,infoButton;
	
	/// <summary>
	/// Shared by every ActivityCell and created once, by the first constructor; img2 is the darker
	/// pressed colour.
	/// </summary>
	static UIImage img1,img2;		// normal, highlighte for table cell button;
	
	public ActivityCell() : base (UITableViewCellStyle.Subtitle,"ActivityCell")
	{
		if(img1==null) {
			img1=ImageUtil.imageWithColor(UIColor.FromRGBA(155,187,255,255));
			img2=ImageUtil.imageWithColor(UIColor.FromRGBA(82,99,136,255));
		}
		
		infoButton=new UIButton(UIButtonType.Custom);
		infoButton.Frame=new CGRect(0,5,32,32);
		infoButton.SetImage(UIImage.FromFile("i.png"),UIControlState.Normal);				
		infoButton.ShowsTouchWhenHighlighted=true;				
		// Taps go through btn_selected, which compares the sender with each button field to choose
		// the callback.
		infoButton.TouchUpInside+=(o,e) => btn_selected(infoButton);

		ContentView.Add(infoButton);

	  	activityButton=new UIButton(UIButtonType.Custom);

		activityButton.SetBackgroundImage(img1,UIControlState.Normal);
	  	activityButton.Frame=new CGRect(0,5,150,48);
		activityButton.SetTitle("Foobar",UIControlState.Normal);
		activityButton.Layer.CornerRadius=5;
		activityButton.Layer.MasksToBounds=true;
		activityButton.HorizontalAlignment=UIControlContentHorizontalAlignment.Center;
		activityButton.SetTitleColor(UIColor.White,UIControlState.Normal);
		activityButton.Font=UIFont.SystemFontOfSize(18);
		activityButton.TouchUpInside+=(o,e) => btn_selected(activityButton);

		ContentView.Add(activityButton);

		BackgroundColor=UIColor.Clear;
	}

 	public static ActivityCell GetCell (UITableView tv)
	{
		var c = tv.DequeueReusableCell ("ActivityCell") as ActivityCell;

		if (c == null) {
			c = new ActivityCell ();
		}

		return c;
	}
	
	/// <summary>
	/// tag is stored in Tag and passed back to activity_cb, so the callback learns which row was
	/// tapped; visible=false hides the info button.
	/// </summary>
	public ActivityCell update(string label,int tag, bool visible,Action<int> activity_cb,Action info_cb) {
		activityButton.SetTitle(label,UIControlState.Normal);
		this.info_cb=info_cb;
		this.activity_cb=activity_cb;
		SelectionStyle=UITableViewCellSelectionStyle.None;

		infoButton.Hidden=!visible;
		this.Tag=tag;

		return this;
	}
	
	public override void LayoutSubviews() {
		base.LayoutSubviews();

		// Bounds are taken from the ContentView's superview, two levels above the button.
		CGRect bounds=infoButton.Superview.Superview.Bounds;
		 
		CGRect r=infoButton.Frame;
		// The info button sits 80 points from the right edge and is centred vertically: a 60-point
		// row and a 32-point button give y=14.
		r.X=bounds.Width-80;
		r.Y=(bounds.Height-r.Height)/2;
		
		infoButton.Frame=r;

		r=activityButton.Frame;
		r.X=60;
		r.Y=(bounds.Height-r.Height)/2;

		activityButton.Frame=r;
	}

	void hack_table_button_highlight(UIButton btn) {
		btn.SetBackgroundImage(img2,UIControlState.Normal);
		// Restores the normal background after MTimer's 100 delay; the pressed image shows until
		// then.
		MTimer.Delay(100.0f, ()=> btn.SetBackgroundImage(img1,UIControlState.Normal));
	}
	
	void btn_selected(UIButton btn) {

		// Only the activity button flashes, and only when a callback is bound.
		if(btn==activityButton && activity_cb!=null) {
			activity_cb((int)Tag);
			hack_table_button_highlight(btn);
		}

		if(btn==infoButton && info_cb!=null) { info_cb(); }
	}

}

public class ActivityTwoCell : UITableViewCell { 

	Action add_cb;
	Action sort_cb;

	UIButton addButton,sortButton;

	/// <summary>
	/// These are separate from ActivityCell's images, though built with the same colours.
	/// </summary>
	static UIImage img1,img2;		// normal, highlighte for table cell button;
	
	public ActivityTwoCell() : base (UITableViewCellStyle.Subtitle,"ActivityTwoCell")
	{
		if(img1==null) {
			img1=ImageUtil.imageWithColor(UIColor.FromRGBA(155,187,255,255));
			img2=ImageUtil.imageWithColor(UIColor.FromRGBA(82,99,136,255));
		}
		
		addButton=new UIButton(UIButtonType.Custom);
		addButton.Frame=new CGRect(0,5,48,48);
		addButton.SetImage(UIImage.FromFile("add.png"),UIControlState.Normal);				
		addButton.SetBackgroundImage(img1,UIControlState.Normal);
		addButton.Layer.CornerRadius=5;
		addButton.Layer.MasksToBounds=true;
		addButton.TouchUpInside+=(o,e) => btn_selected(addButton);

		ContentView.Add(addButton);

	  	sortButton=new UIButton(UIButtonType.Custom);
	  	sortButton.Frame=new CGRect(10,5,48,48);
		sortButton.SetImage(UIImage.FromFile("menu_plain.png"),UIControlState.Normal);
		sortButton.SetBackgroundImage(img1,UIControlState.Normal);
		sortButton.Layer.CornerRadius=5;
		sortButton.Layer.MasksToBounds=true;
		sortButton.TouchUpInside+=(o,e) => btn_selected(sortButton);

		ContentView.Add(sortButton);

		BackgroundColor=UIColor.Clear;
	}

 	public static ActivityTwoCell GetCell (UITableView tv)
	{
		var c = tv.DequeueReusableCell ("ActivityTwoCell") as ActivityTwoCell;

		if (c == null) {
			c = new ActivityTwoCell ();
		}

		return c;
	}
	
	public ActivityTwoCell update(Action add_cb,Action sort_cb) {
		this.add_cb=add_cb;
		this.sort_cb=sort_cb;

		SelectionStyle=UITableViewCellSelectionStyle.None;
		return this;
	}
	
	public override void LayoutSubviews() {
		base.LayoutSubviews();

		CGRect bounds=sortButton.Superview.Superview.Bounds;
		
		CGRect r=addButton.Frame;
		// The buttons sit at fixed x positions 60 and 162; only their vertical position follows
		// the row height.
		r.X=60;
		r.Y=(bounds.Height-r.Height)/2;
		addButton.Frame=r;
		
		r=sortButton.Frame;
		r.X=162;
		r.Y=(bounds.Height-r.Height)/2;

		sortButton.Frame=r;
	}
	
	void hack_table_button_highlight(UIButton btn) {
		btn.SetBackgroundImage(img2,UIControlState.Normal);
		MTimer.Delay(100.0f, ()=> btn.SetBackgroundImage(img1,UIControlState.Normal));
	}

	void btn_selected(UIButton btn) {

		if(btn==addButton && add_cb!=null)  { add_cb(); }
		if(btn==sortButton && sort_cb!=null) { sort_cb(); }

		// Unlike ActivityCell, both buttons flash on every tap, even when no callback is bound.
		hack_table_button_highlight(btn);
	}

}

}
