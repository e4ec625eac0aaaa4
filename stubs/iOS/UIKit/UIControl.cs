// Stand-in for UIKit's UIControl (iOS): enabled/selected/highlighted state and the control events that touches raise.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	[Flags]
	public enum UIControlState : ulong { Normal = 0, Highlighted = 1, Disabled = 2, Selected = 4 }

	[Flags]
	public enum UIControlEvent : ulong { TouchUpInside = 1 << 6, ValueChanged = 1 << 12 }

	public enum UIControlContentHorizontalAlignment : long { Center, Left, Right, Fill }

	public partial class UIControl : UIView
	{
		readonly List<(EventHandler handler, UIControlEvent events)> targets = new List<(EventHandler, UIControlEvent)> ();

		public UIControl () { }
		public UIControl (CGRect frame) : base (frame) { }
		public UIControl (IntPtr handle) : base (handle) { }

		public virtual bool Enabled { get; set; } = true;
		public virtual bool Selected { get; set; }
		public virtual bool Highlighted { get; set; }
		public virtual UIControlContentHorizontalAlignment HorizontalAlignment { get; set; }

		public UIControlState State {
			get {
				var s = UIControlState.Normal;
				if (Highlighted) s |= UIControlState.Highlighted;
				if (!Enabled) s |= UIControlState.Disabled;
				if (Selected) s |= UIControlState.Selected;
				return s;
			}
		}

		public void AddTarget (EventHandler handler, UIControlEvent events) { targets.Add ((handler, events)); }
		public void RemoveTarget (EventHandler handler, UIControlEvent events) { targets.RemoveAll (t => t.handler == handler && t.events == events); }

		public virtual void SendActionForControlEvents (UIControlEvent events)
		{
			foreach (var t in targets.ToArray ())
				if ((t.events & events) != 0)
					t.handler (this, EventArgs.Empty);
		}

		public event EventHandler TouchUpInside { add { AddTarget (value, UIControlEvent.TouchUpInside); } remove { RemoveTarget (value, UIControlEvent.TouchUpInside); } }
		public event EventHandler ValueChanged { add { AddTarget (value, UIControlEvent.ValueChanged); } remove { RemoveTarget (value, UIControlEvent.ValueChanged); } }

		// touches: highlighted while the finger is down inside; lifting it inside is a tap
		bool host_inside (NSSet touches)
		{
			var t = touches.AnyObject as UITouch;
			return t != null && Bounds.Inset (-20, -20).Contains (t.LocationInView (this));
		}

		public override void TouchesBegan (NSSet touches, UIEvent evt)
		{
			if (!Enabled)
				return;
			// a control's own tap comes before a single-tap recogniser further up (which fails)
			for (var v = Superview; v != null; v = v.Superview)
				foreach (var r in v.GestureRecognizers)
					if (r is UITapGestureRecognizer tap && tap.NumberOfTapsRequired == 1 && tap.NumberOfTouchesRequired == 1 && r.State == UIGestureRecognizerState.Possible)
						r.State = UIGestureRecognizerState.Failed;
			Highlighted = true;
		}

		public override void TouchesMoved (NSSet touches, UIEvent evt)
		{
			if (Enabled)
				Highlighted = host_inside (touches);
		}

		public override void TouchesEnded (NSSet touches, UIEvent evt)
		{
			if (!Enabled)
				return;
			Highlighted = false;
			if (host_inside (touches)) {
				host_tapped (touches.AnyObject as UITouch);
				SendActionForControlEvents (UIControlEvent.TouchUpInside);
			}
		}

		public override void TouchesCancelled (NSSet touches, UIEvent evt) { Highlighted = false; }

		// what a tap does to the control itself (a switch flips, a segment is chosen), before TouchUpInside
		internal virtual void host_tapped (UITouch touch) { }
	}
}
