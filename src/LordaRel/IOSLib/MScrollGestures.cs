/*
 * Turns a pan gesture on an MScrollView into press feedback, a tap callback and optional dragging
 * of the view's mesh. The constructor builds an MPanGesture whose handler switches on the gesture
 * state. Connect attaches that gesture to the view and enables it; the view creates this object
 * and calls Connect from gestures_init. Began records start_point and start_time. Changed updates
 * the tap and tracking flags and moves the mesh while tracking. Ended fires TouchUpInside for a
 * tap or animates the mesh back to move_start.
 */
using System;
using OpenTK;
using CoreGraphics;
using LordaRel.C2D;
using LordaRel.XP;
using OBLADOR;

namespace LordaRel.IOSLib
{
	public class MScrollGestures
	{
		MScrollView btn;
		MPanGesture gesture;
		bool tap_wanted, small_exceeded, pause_exceeded, tracking;
		public bool track_horiz = false;
		public bool track_vert = false;
		public bool track_only = false;
		CGPoint move_start;

		CCPoint start_point;
		DateTime start_time;

		public MScrollGestures(MScrollView button)
		{
			btn = button;
			gesture = new MPanGesture ((g) => {
				switch (g.State) {
				case MGestureState.Began:
					btn.Selected = false;
					btn.gesture_active = true;
					tap_wanted = true;

					small_exceeded = false;
					pause_exceeded = false;
					tracking = false;
					btn.Select (tap_wanted);

					start_point = g.cur_point;
					start_time = DateTime.Now;
					break;
				case MGestureState.Changed:
					tap_wanted = is_tap_wanted (g.cur_point);
					small_exceeded = small_exceeded || !is_small_move (g.cur_point);
					pause_exceeded = DateTime.Now > start_time.AddMilliseconds (200);

					if (!tracking) {
						if (track_horiz || track_vert) {
							// With track_only set, tracking starts on the first Changed event.
							// Otherwise the finger must rest for more than 200 ms while still
							// inside the small-move limit. Because small_exceeded is only reset in
							// Began, one larger move rules tracking out for the rest of the
							// gesture.
							if (track_only || (!track_only && pause_exceeded && !small_exceeded)) {
								tracking = true;
								move_start = btn.main_mesh.layer_Position;
							}
						}
					}

					if (tracking) {
						tap_wanted = false;

						// The offset is measured from the gesture's start point and added to the
						// mesh position saved in move_start, so each event places the mesh from
						// the same origin rather than stepping on from its last position.
						CCPoint ptv = g.cur_point - start_point;
						CGPoint ptv2;
						if (track_vert) {
							if (ptv.Y > 0)
								ptv.Y = 0;		//Can't move up
							ptv2 = new CGPoint (move_start.X, move_start.Y + (nfloat)ptv.Y);
						} else if (track_horiz) {
							ptv2 = new CGPoint (move_start.X + (nfloat)ptv.X, move_start.Y);
						} else {
							ptv2 = new CGPoint (move_start.X + (nfloat)ptv.X, move_start.Y + (nfloat)ptv.Y);
						}
						btn.main_mesh.layer_Position = ptv2;
					}

					btn.Select (tap_wanted);

					if (tap_wanted) {
						Log.imsg ("btn changed");
					}
					break;
				case MGestureState.Ended:
					// On release, a tap needs the final point still within the tap limit and no
					// drag; a tracked gesture springs back to move_start instead.
					tap_wanted = is_tap_wanted (g.cur_point);
					if (tracking)
						tap_wanted = false;

					btn.gesture_active = false;
					btn.Select (false);

					if (tap_wanted && btn.TouchUpInside != null)
						btn.TouchUpInside (btn);

					if (tracking)
						btn.animate_back (move_start);
					break;
				}
			});
		}

		bool is_tap_wanted(CCPoint pt)
		{
			CGRect rect_f = btn.main_mesh.layer_Frame;
			// A tap survives while the value MathStd.dist2_pt_pt gives for start_point and pt
			// stays at or below three times the frame width; is_small_move applies the same test
			// with half the width.
			if (MathStd.dist2_pt_pt (start_point, pt) > (rect_f.Width * 3))
				return false;
			else
				return true;
		}
		bool is_small_move(CCPoint pt)
		{
			CGRect rect_f = btn.main_mesh.layer_Frame;
			if (MathStd.dist2_pt_pt (start_point, pt) > (rect_f.Width / 2))
				return false;
			else
				return true;
		}

		public void Connect()
		{
			btn.AddGestureRecognizer (gesture);
			gesture.Enabled = true;
		}
	}
}
