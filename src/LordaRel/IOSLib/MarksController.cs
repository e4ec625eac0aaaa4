/*
 * Coordinates mark edits between a MarksModel and a MarksView that is created on first use and
 * placed in the scene's marks layer. Each change to a mark (add, remove, move, retext) updates the
 * model, refreshes the view, and marks the data dirty with the current clib.time. tick saves the
 * model only once at least 3 clib.time units have passed since the last change, so a quick run of
 * edits leads to a single save. tick also processes fleet updates whenever MarksModel.fleet_update
 * is set.
 */
using System;
using CoreGraphics;
using Foundation;
using UIKit;
using ObjCRuntime;
using CoreAnimation;
using OpenTK;
using FenneRo;

namespace LordaRel.IOSLib
{
	public class MarksController
	{
		Background bg;
		public MarksView view;
		public MarksModel model;
		public MarkInfo selected_mark;
		/// <summary>
		/// Static, so all controllers share one counter: the first new mark is named "Mark 1", the
		/// next "Mark 2", and so on.
		/// </summary>
		static int count = 1;
		int last_update;
		public static MarkInfo sel_mark;
		bool marks_dirty = false;

		public MarksController (Background bg)
		{
			this.bg = bg;
			model = new MarksModel ();
			// update_view builds the view and adds it to SceneController.instance, so the scene
			// controller must exist before construction.
			update_view ();
		}

		public void add_mark (LLPointD loc)
		{
			model.add_mark (loc, String.Format ("Mark {0}", count++));
			update_view ();
			set_dirty ();
		}

		public void remove_mark (MarkInfo mark)
		{
			model.remove_mark (mark);
			update_view ();
			set_dirty ();
		}

		public void update_location (MarkInfo mark, LLPointD ll)
		{
			model.update_location (mark, ll);
			update_view ();
			set_dirty ();
		}

		void set_dirty ()
		{
			marks_dirty = true;
			last_update = clib.time ();
		}

		public void tick ()
		{
			if (MarksModel.fleet_update != null) {
				model.process_fleet ();
				update_view ();
			}
			if (!marks_dirty)
				return;
			// With last_update 100 and the time now 102, 103 > 102 returns early; the save happens
			// at time 103 or later. Each new edit pushes this point back.
			if (last_update + 3 > clib.time ())
				return;
			// The flag is cleared before saving, so a change made during the save sets it again
			// and is saved later.
			marks_dirty = false;
			model.state_persist ();
		}

		public void edit_mark (MarkInfo mark, string txt)
		{
			model.update_text (mark, txt);
			update_view ();
			set_dirty ();
		}

		public void mark_selected (MarkInfo mark)
		{
            selected_mark = mark;
            sel_mark = mark;
            Navigation.selection_show(mark.location, view);
		}

		public void update_view ()
		{
			if (view == null) {
				view = new MarksView (bg, this);
				SceneController.instance.view.marks_layer.AddSubview (view);
			}
			view.scene_update ();
		}

		public void touch_mark_move (MarkInfo mark_hit, LLPointD ll)
		{
            // A locked mark ignores drags and the selection is not moved.
            if (MarksModel.is_location_locked(mark_hit))
                return;
			update_location (mark_hit, ll);
			Navigation.selection_show (ll, view);
		}

        public static void selection_reset()
        {
            MarksController mc = Navigation.labels;
            if (mc == null)
                return;
            // Only the instance selection is cleared; the static sel_mark keeps its value.
            mc.selected_mark = null;
        }
	}
}
