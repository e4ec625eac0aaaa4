// Stand-in for UIKit's UIView (iOS): geometry, hierarchy, hit testing, autoresizing, layout and animation blocks; views are not drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using iOSHost;

namespace UIKit
{
	[Flags]
	public enum UIViewAutoresizing : ulong
	{
		None = 0, FlexibleLeftMargin = 1, FlexibleWidth = 2, FlexibleRightMargin = 4,
		FlexibleTopMargin = 8, FlexibleHeight = 16, FlexibleBottomMargin = 32,
		FlexibleMargins = FlexibleLeftMargin | FlexibleRightMargin | FlexibleTopMargin | FlexibleBottomMargin,
		FlexibleDimensions = FlexibleWidth | FlexibleHeight,
		All = FlexibleMargins | FlexibleDimensions,
	}

	public partial class UIView : UIResponder
	{
		CGPoint center;
		CGRect bounds;
		CGAffineTransform transform = CGAffineTransform.MakeIdentity ();
		readonly List<UIView> subviews = new List<UIView> ();
		readonly List<UIGestureRecognizer> recognizers = new List<UIGestureRecognizer> ();
		CALayer layer;
		nfloat alpha = 1;
		bool needs_layout = true;
		internal UIViewController host_controller;	// set when this view is a controller's root view

		public UIView () { }
		public UIView (CGRect frame) { Frame = frame; }
		public UIView (IntPtr handle) : base (handle) { }

		// the layer behind the view: made on first use; the GL view gives its own kind
		public CALayer Layer {
			get {
				if (layer == null) {
					layer = host_make_layer ();
					host_sync_layer ();
				}
				return layer;
			}
		}
		public virtual CALayer host_make_layer () { return new CALayer (); }

		// what `views` shows of the view beside class and frame: a label's text, a button's title, ...
		public virtual string host_describe () { return ""; }

		// geometry
		public virtual CGRect Frame {
			get {
				if (transform.IsIdentity)
					return new CGRect (center.X - bounds.Width / 2, center.Y - bounds.Height / 2, bounds.Width, bounds.Height);
				var s = transform.TransformSize (bounds.Size);
				nfloat w = (nfloat)Math.Abs (s.Width), h = (nfloat)Math.Abs (s.Height);
				return new CGRect (center.X - w / 2, center.Y - h / 2, w, h);
			}
			set {
				var size = value.Size;
				if (!transform.IsIdentity) {
					var s = transform.TransformSize (new CGSize (1, 1));
					size = new CGSize (s.Width == 0 ? size.Width : (nfloat)Math.Abs (size.Width / s.Width), s.Height == 0 ? size.Height : (nfloat)Math.Abs (size.Height / s.Height));
				}
				center = new CGPoint (value.X + value.Width / 2, value.Y + value.Height / 2);
				set_size (size);
				host_geometry_changed ();
			}
		}

		public virtual CGRect Bounds {
			get { return bounds; }
			set {
				bounds.Location = value.Location;
				set_size (value.Size);
				host_geometry_changed ();
			}
		}

		public virtual CGPoint Center {
			get { return center; }
			set {
				center = value;
				host_geometry_changed ();
			}
		}

		public virtual CGAffineTransform Transform {
			get { return transform; }
			set {
				transform = value;
				host_geometry_changed ();
			}
		}

		void set_size (CGSize size)
		{
			var old = bounds.Size;
			bounds.Size = size;
			if (old == size)
				return;
			foreach (var v in subviews)
				v.host_autoresize (old, size);
			SetNeedsLayout ();
		}

		// keeps the subview's place in its superview as the superview changes size
		void host_autoresize (CGSize old, CGSize now)
		{
			var m = AutoresizingMask;
			if (m == UIViewAutoresizing.None)
				return;
			var f = Frame;
			nfloat x = f.X, w = f.Width, y = f.Y, h = f.Height;
			spread (now.Width - old.Width, m.HasFlag (UIViewAutoresizing.FlexibleLeftMargin), m.HasFlag (UIViewAutoresizing.FlexibleWidth), m.HasFlag (UIViewAutoresizing.FlexibleRightMargin), ref x, ref w, old.Width - f.Right);
			spread (now.Height - old.Height, m.HasFlag (UIViewAutoresizing.FlexibleTopMargin), m.HasFlag (UIViewAutoresizing.FlexibleHeight), m.HasFlag (UIViewAutoresizing.FlexibleBottomMargin), ref y, ref h, old.Height - f.Bottom);
			Frame = new CGRect (x, y, w, h);
		}

		// shares delta among the flexible parts, in proportion to their sizes (evenly when all are 0)
		static void spread (nfloat delta, bool fl, bool fs, bool fr, ref nfloat pos, ref nfloat size, nfloat right)
		{
			if (delta == 0 || !(fl || fs || fr))
				return;
			nfloat a = fl ? (nfloat)Math.Max (0, (double)pos) : 0, b = fs ? (nfloat)Math.Max (0, (double)size) : 0, c = fr ? (nfloat)Math.Max (0, (double)right) : 0;
			nfloat sum = a + b + c;
			int n = (fl ? 1 : 0) + (fs ? 1 : 0) + (fr ? 1 : 0);
			nfloat da = !fl ? 0 : sum > 0 ? delta * a / sum : delta / n;
			nfloat db = !fs ? 0 : sum > 0 ? delta * b / sum : delta / n;
			pos += da;
			size += db;
		}

		// the host keeps the layer in step with the view
		void host_geometry_changed ()
		{
			host_sync_layer ();
		}
		partial void host_sync_layer ();

		// hierarchy
		public UIView Superview { get; private set; }
		public UIView[] Subviews { get { return subviews.ToArray (); } }
		public virtual UIWindow Window {
			get {
				for (var v = this; v != null; v = v.Superview)
					if (v is UIWindow w)
						return w;
				return null;
			}
		}

		public override UIResponder NextResponder { get { return (UIResponder)host_controller ?? Superview; } }

		public virtual void AddSubview (UIView view) { InsertSubview (view, subviews.Count); }
		public void Add (UIView view) { AddSubview (view); }
		public void AddSubviews (params UIView[] views) { foreach (var v in views) AddSubview (v); }

		public virtual void InsertSubview (UIView view, nint atIndex)
		{
			if (view == null || view == this)
				return;
			bool appears = host_on_screen && !(view.host_on_screen);
			if (appears)
				view.host_appearance (true, false);
			if (view.Superview == this)
				subviews.Remove (view);
			else
				view.host_detach ();
			subviews.Insert ((int)Math.Max (0, Math.Min ((long)atIndex, subviews.Count)), view);
			view.Superview = this;
			view.SetNeedsLayout ();
			SetNeedsLayout ();
			if (appears)
				view.host_appearance (true, true);
		}

		public void InsertSubviewBelow (UIView view, UIView siblingSubview) { InsertSubview (view, Math.Max (0, subviews.IndexOf (siblingSubview))); }

		public void BringSubviewToFront (UIView view) { if (subviews.Remove (view)) subviews.Add (view); }
		public void SendSubviewToBack (UIView view) { if (subviews.Remove (view)) subviews.Insert (0, view); }

		public virtual void RemoveFromSuperview ()
		{
			if (Superview == null)
				return;
			bool disappears = host_on_screen;
			if (disappears)
				host_appearance (false, false);
			host_detach ();
			if (disappears)
				host_appearance (false, true);
		}

		void host_detach ()
		{
			if (Superview == null)
				return;
			Superview.subviews.Remove (this);
			Superview = null;
			if (IsFirstResponder || host_any (v => v.IsFirstResponder))
				UIResponder.host_first_responder?.ResignFirstResponder ();
		}

		bool host_any (Func<UIView, bool> f) { return subviews.Any (v => f (v) || v.host_any (f)); }

		// in a visible window: the view controllers of views that come and go get their appearance calls
		internal bool host_on_screen { get { var w = Window; return w != null && w.host_visible; } }

		internal void host_appearance (bool appearing, bool done)
		{
			var c = host_controller;
			if (c != null) {
				if (appearing && !done) c.ViewWillAppear (false);
				else if (!appearing && !done) c.ViewWillDisappear (false);
				else if (!appearing) c.ViewDidDisappear (false);
			}
			foreach (var v in subviews.ToArray ())
				v.host_appearance (appearing, done);
		}

		// state
		public virtual bool Hidden { get; set; }
		public virtual nfloat Alpha { get { return alpha; } set { alpha = value < 0 ? 0 : value > 1 ? 1 : value; } }
		public virtual nint Tag { get; set; }
		public virtual UIColor BackgroundColor { get; set; }
		public virtual UIColor TintColor { get; set; }
		public virtual bool UserInteractionEnabled { get; set; } = true;
		public virtual bool MultipleTouchEnabled { get; set; }
		public virtual bool ClipsToBounds { get; set; }
		public virtual bool Opaque { get; set; } = true;
		public virtual UIViewAutoresizing AutoresizingMask { get; set; }
		public virtual nfloat ContentScaleFactor { get; set; } = UIScreen.host_scale;

		// layout and drawing (views keep state only; a layout pass runs on the main loop)
		public virtual void LayoutSubviews () { }
		public virtual void Draw (CGRect rect) { }
		public virtual void SetNeedsDisplay () { }

		static bool layout_posted;

		public virtual void SetNeedsLayout ()
		{
			needs_layout = true;
			if (!layout_posted && MainLoop.main_thread != null) {
				layout_posted = true;
				MainLoop.post (host_layout_pass);
			}
		}

		internal void host_layout ()
		{
			if (needs_layout) {
				needs_layout = false;
				host_controller?.ViewWillLayoutSubviews ();
				LayoutSubviews ();
				host_controller?.ViewDidLayoutSubviews ();
			}
			foreach (var v in subviews.ToArray ())
				v.host_layout ();
		}

		// lays out every window's views that need it
		internal static void host_layout_pass ()
		{
			layout_posted = false;
			foreach (var w in UIApplication.SharedApplication.Windows)
				w.host_layout ();
		}

		// hit testing and coordinates
		public virtual UIView HitTest (CGPoint point, UIEvent uievent)
		{
			if (Hidden || Alpha < 0.01f || !UserInteractionEnabled || !PointInside (point, uievent))
				return null;
			for (int i = subviews.Count - 1; i >= 0; i--) {
				var v = subviews [i];
				var hit = v.HitTest (v.host_from_superview (point), uievent);
				if (hit != null)
					return hit;
			}
			return this;
		}

		public virtual bool PointInside (CGPoint point, UIEvent uievent) { return Bounds.Contains (point); }

		CGPoint host_to_superview (CGPoint p)
		{
			var d = transform.TransformPoint (new CGPoint (p.X - bounds.GetMidX (), p.Y - bounds.GetMidY ()));
			return new CGPoint (center.X + d.X, center.Y + d.Y);
		}

		CGPoint host_from_superview (CGPoint p)
		{
			var d = transform.Invert ().TransformPoint (new CGPoint (p.X - center.X, p.Y - center.Y));
			return new CGPoint (bounds.GetMidX () + d.X, bounds.GetMidY () + d.Y);
		}

		// to the coordinates of the top of this view's tree (the window); a window's own points pass through
		internal CGPoint host_to_window (CGPoint p)
		{
			for (var v = this; v.Superview != null; v = v.Superview)
				p = v.host_to_superview (p);
			return p;
		}

		internal CGPoint host_from_window (CGPoint p)
		{
			var chain = new List<UIView> ();
			for (var v = this; v.Superview != null; v = v.Superview)
				chain.Add (v);
			for (int i = chain.Count - 1; i >= 0; i--)
				p = chain [i].host_from_superview (p);
			return p;
		}

		public CGRect ConvertRectToView (CGRect rect, UIView toView)
		{
			var a = host_to_window (rect.Location);
			var b = host_to_window (new CGPoint (rect.Right, rect.Bottom));
			if (toView != null) {
				a = toView.host_from_window (a);
				b = toView.host_from_window (b);
			}
			return host_box (a, b);
		}

		static CGRect host_box (CGPoint a, CGPoint b)
		{
			return new CGRect ((nfloat)Math.Min (a.X, b.X), (nfloat)Math.Min (a.Y, b.Y), (nfloat)Math.Abs (b.X - a.X), (nfloat)Math.Abs (b.Y - a.Y));
		}

		// gesture recognisers
		public virtual UIGestureRecognizer[] GestureRecognizers { get { return recognizers.ToArray (); } }

		public virtual void AddGestureRecognizer (UIGestureRecognizer recognizer)
		{
			recognizer.View?.recognizers.Remove (recognizer);
			recognizers.Add (recognizer);
			recognizer.host_set_view (this);
		}

		// animation: views are not drawn, so the changes take effect at once; the completion comes after the duration
		public static void Animate (double duration, Action animation) { Animate (duration, animation, null); }
		public static void Animate (double duration, Action animation, Action completion)
		{
			animation?.Invoke ();
			if (completion != null)
				NSTimer.CreateScheduledTimer (duration, t => completion ());
		}

		public override string Description { get { return GetType ().Name + " " + Frame; } }
	}
}
