// Stand-in for UIKit's UIScrollView (iOS): content size and offset (the bounds origin); its pan recogniser scrolls by drag, with paging.
using System;
using CoreGraphics;

namespace UIKit
{
	public partial class UIScrollView : UIView
	{
		public UIScrollView () { host_init (); }
		public UIScrollView (CGRect frame) : base (frame) { host_init (); }
		public UIScrollView (IntPtr handle) : base (handle) { host_init (); }

		void host_init ()
		{
			PanGestureRecognizer = new host_scroll_pan (this);
			AddGestureRecognizer (PanGestureRecognizer);
		}

		public UIPanGestureRecognizer PanGestureRecognizer { get; private set; }
		public virtual CGSize ContentSize { get; set; }
		public virtual bool PagingEnabled { get; set; }
		public virtual bool DelaysContentTouches { get; set; } = true;
		public virtual bool AlwaysBounceVertical { get; set; }

		public virtual CGPoint ContentOffset {
			get { return Bounds.Location; }
			set {
				if (value == Bounds.Location)
					return;
				Bounds = new CGRect (value, Bounds.Size);
				host_scrolled ();
			}
		}

		// the offset moved: a table lays out its rows and tells its delegate
		internal virtual void host_scrolled () { }

		internal bool host_can_scroll (bool vertical)
		{
			return vertical ? ContentSize.Height > Bounds.Height || AlwaysBounceVertical : ContentSize.Width > Bounds.Width;
		}

		CGPoint host_clamp (CGPoint p)
		{
			return new CGPoint ((nfloat)Math.Max (0, Math.Min ((double)p.X, (double)(ContentSize.Width - Bounds.Width))),
				(nfloat)Math.Max (0, Math.Min ((double)p.Y, (double)(ContentSize.Height - Bounds.Height))));
		}

		// dragging: the content follows the finger, within the content; a paging view settles on a whole page
		class host_scroll_pan : UIPanGestureRecognizer
		{
			readonly UIScrollView sv;
			CGPoint start;

			public host_scroll_pan (UIScrollView sv)
			{
				this.sv = sv;
				AddTarget (drag);
			}

			// begins only along a direction in which there is something to scroll
			internal override bool host_may_begin (CGPoint centroid)
			{
				var t = host_touches [0];
				return sv.host_can_scroll (Math.Abs (t.host_location.Y - t.host_start.Y) >= Math.Abs (t.host_location.X - t.host_start.X));
			}

			void drag ()
			{
				if (State == UIGestureRecognizerState.Began)
					start = sv.ContentOffset;
				var t = TranslationInView (null);
				var p = sv.host_clamp (new CGPoint (start.X - t.X, start.Y - t.Y));
				if (State == UIGestureRecognizerState.Ended && sv.PagingEnabled && sv.Bounds.Width > 0 && sv.Bounds.Height > 0)
					p = sv.host_clamp (new CGPoint ((nfloat)(Math.Round (p.X / sv.Bounds.Width) * sv.Bounds.Width), (nfloat)(Math.Round (p.Y / sv.Bounds.Height) * sv.Bounds.Height)));
				if (State != UIGestureRecognizerState.Cancelled)
					sv.ContentOffset = p;
			}
		}
	}
}
