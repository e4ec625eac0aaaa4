using System;
using System.Collections.Generic;
using Foundation;
using UIKit;
using ObjCRuntime;
using FenneRo;
using OBLADOR;

namespace LordaRel.IOSLib
{
	public class TrackController
	{
		public TrackModel model;
		public TrackView  view;
		public TrackPoint last_nearest;
		private Background bg;
		private bool       loaded          = false;
		private bool       shown           = false;
		public  static int MaxDisplayPoints= 5000;
		public  static int MaxActiveGap    = 200;		// meters, how close two points have to be to be considered active.
		public TrackController(Background bg) {
			this.bg = bg;
		}
		public void tc_load(int type) {
            model  = new TrackModel(type, TRACKLOAD.N_TAIL, MaxDisplayPoints);
			// Loading only builds the model; the view is created later by show_check once both
			// loaded is set and the view has not been shown.
			loaded = true;  // load might be called when the view is not up.
		}
		public void init(bool test) {
		}
		public void show_check() {
			if(shown == true)   return;
			if(loaded == false) return;
			view = new TrackView(bg, this);
			SceneController.instance.view.track_layer.InsertSubview(view);
			view.scene_update();
			shown = true;
		}

		public LLPointD nearest_point(LLPointD pt) {
			last_nearest = model.nearest(pt);
			// The model signals "no nearest point" with null or (0,0), in which case the query point
			// itself is returned.
			if(last_nearest == null || (last_nearest.lat == 0 && last_nearest.lon == 0))
				return pt;
			else
				return new LLPointD(last_nearest.lat, last_nearest.lon);
		}
		public void refresh_display() {
			// Clearing the list before clean_refresh makes the view rebuild from an empty model.
			model.pt_list = new List<TrackPoint>();
			view.clean_refresh();	
		}
		public void kill() {
			view.kill();
		}
		
		/******************************************************/
		/*** Show a single point as it is tracked           ***/
		/******************************************************/
		public void view_append_one_point(TrackPoint pt) {
			bool num_points_changed;
			bool draw_active       = true;
			bool draw_line         = true;
			TrackPoint prev_mark2  = null;
			
			// Remember the oldest point before appending; if the append drops points, the segment
			// from it to the new head must be removed from the view.
			if(model.pt_list.Count > 1) {
				prev_mark2 = model.pt_list[0];
			}
			model.trackmodel_append(pt, out num_points_changed);
			
			// malformed
			if(model.pt_list.Count <= 1) {
				return;
			}
			
			TrackPoint previous    = model.pt_list[model.pt_list.Count - 1 - 1];   
			TrackPoint next        = pt;
			
			// too far away?
			// we also leave in a flag that indicates we draw, but do not make
			// this segment the active segment.
			if(NavCalc.calc_bd(new LLPointD(previous.lat, previous.lon), new LLPointD(next.lat, next.lon)).dist > MaxActiveGap) {
				draw_active = false;
			}

			next.draw_active = draw_active;
			next.draw_line   = draw_line;
		
			view.add_one_segment(previous, next);
			if(num_points_changed) {
				TrackPoint mark_point  = prev_mark2;
				TrackPoint new_point   = model.pt_list[0];
				// If the new oldest point carries an hour mark, deleting one segment would leave
				// the mark wrong, so the whole view is redrawn.
				if( ! (new_point.showmark) ) {
					view.delete_segment(mark_point, new_point);
				} else {
					view.clean_refresh();
				}
			}

		}

		/******************************************************/
		/*** Display a track log                            ***/
		/******************************************************/
		public void view_add_all_points() {
			TrackPoint previous    = null;   
			long last_mark_epoch = 0;
			TrackPoint legacy_prev_mark = null;
			foreach (TrackPoint next in model.pt_list) {
				bool draw_active     = false;				
				bool draw_segment_line   = true;

				// Draw a segment at all?
				if(previous != null) {
					// Gaps under 4 hours count as active; over 26 hours no line is drawn at all.
					// Between the two, the line is drawn but inactive.
					if(next.timestamp2 - previous.timestamp2 < 4 * 3600) {
						draw_active = true;
					}
					if(next.timestamp2 - previous.timestamp2 > 26 * 3600) {	// a day and 2 hours separate one line from the next; don't draw a line
						draw_segment_line = false;
					}
				}
				
				// too far away?
				if(previous != null) {
					if(NavCalc.calc_bd(new LLPointD(previous.lat, previous.lon), new LLPointD(next.lat, next.lon)).dist > MaxActiveGap) {
						draw_active = false;
					}
				}
				// Marks are checked before draw_active is stored; an inactive segment never gets a
				// mark.
				check_for_mark(next, previous, ref last_mark_epoch, ref legacy_prev_mark, draw_active);
				next.draw_active   = draw_active;
				next.draw_line     = draw_segment_line;
				view.add_one_segment(previous, next);	
				previous           = next;			
			}
		}
		/// <summary>
		/// Shows at most one mark per clock hour, and skips a new hour's mark if it lies under 400
		/// m from the last shown mark. The first qualifying point only seeds last_mark and is never
		/// marked itself.
		/// </summary>
		private void check_for_mark(TrackPoint pt, TrackPoint prev_pt, ref long last_mark, ref TrackPoint prev_mark, bool draw_line) {
			const bool chatty = false;
			if(chatty) Console.WriteLine("check_for_mark 1 ({0},{1}) {2} {3} {4}", pt.lat, pt.lon, pt.timestamp2, DateUtil.time_format_plain(pt.timestamp2), DateUtil.time_format(pt.timestamp2));
			// Cleared first so a point reprocessed on redraw loses any stale mark.
			pt.showmark = false;
			if(prev_pt == null) { if(chatty) Console.WriteLine("check_for_mark 1b "); return; }
			if(! draw_line)     { if(chatty) Console.WriteLine("check_for_mark 1b "); return; }
			if(chatty) Console.WriteLine("check_for_mark 2 ({0},{1}) ", prev_pt.lat, prev_pt.lon);
			if(last_mark == 0) {
				last_mark = DateUtil.hour_epoch(pt.timestamp2);
				if(chatty) Console.WriteLine("check_for_mark 3 last was zero lastmark={0} {1}", last_mark, DateUtil.time_format(last_mark));
				return;
			}
			long hour_epoch = DateUtil.hour_epoch(pt.timestamp2);
			if(chatty) Console.WriteLine("check_for_mark 4 hour_epoch={0} tm={1} last_epoch={2} last_mark={3}", hour_epoch, DateUtil.time_format(hour_epoch), last_mark, DateUtil.time_format(last_mark)); 
			if(hour_epoch == last_mark) {
				if (chatty) Console.WriteLine("check_for_mark 5 hour_epoch={0} tm={1} last_epoch={2} last_mark={3}", hour_epoch, DateUtil.time_format(hour_epoch), last_mark, DateUtil.time_format(last_mark)); 
				return;				
			}
			//we have a new hour.
			if (chatty) Console.WriteLine("check_for_mark 6 lastmark=hour_epoch={0} {1}", hour_epoch, DateUtil.time_format(hour_epoch));
			if(prev_mark != null) {
				BEARING_DIST bd = NavCalc.calc_bd(prev_mark.asLLPoint(),
				                                  pt.asLLPoint());
				if(chatty) Console.WriteLine("check_for_mark 7");
				if(bd.dist < 400) {
					if(chatty) Console.WriteLine("check_for_mark 8 ignore too close {0}", bd.dist);
					return;
				}
			}
			if(chatty) Console.WriteLine("check_for_mark 9 SHOW MARK timestamp={0}", DateUtil.time_format(pt.timestamp2));
			last_mark      = hour_epoch;
			pt.showmark    = true;
			prev_mark      = pt;			
		}
	}
}
