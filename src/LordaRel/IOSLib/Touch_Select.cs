/*
 * Keeps one process-wide selection mode and switches between calipers, popup select, point picking
 * and route picking. Switching to a different mode first runs select_mode_reset, which hides the
 * extra menus and the selection, then, if a mode was active, clears the old-select sprite, the
 * calipers and the point picker and sets the mode to None. The constructor stores itself in the
 * static instance, so the last TouchSelect built is the one reached statically.
 */
namespace LordaRel.IOSLib
{
using OpenTK;
using OpenTK.Graphics.ES20;
using OBLADOR;


	public class
TouchSelect
{
	TouchMove touch_move;
	public static TouchSelect instance;
	public static SelectType select_mode = SelectType.None;
	public static Vector2 stored_location;
	public static Vector3d stored_loc;


	public
	TouchSelect(TouchMove touch_move)
	{
	this.touch_move = touch_move;
	instance = this;
	}
	public void
	select_mode_reset()
	{
	ExtraUI.instance.hide_markedit();
	ExtraUI.instance.hide_caliper_menu();
	ExtraUI.instance.hide_chart_menu();
	ExtraUI.instance.hide_track_select();

	Navigation.selection_hide();

	// The menus and selection above are hidden even when no mode is active; only the mode-specific
	// cleanup below is skipped.
	if (select_mode == SelectType.None)
		{ return; }

	if (SceneController.touch_oldselect != null)
		SceneController.touch_oldselect.reset_touch_location();

	if (SceneController.calipers != null)
		SceneController.calipers.reset();

	ExtraUI.instance.hide_pointpicker();

	select_mode = SelectType.None;

	return;
	}
	void
	select_mode_switch(SelectType new_mode)
	{
	// Choosing the current mode again does nothing here, so select_points while already in Points
	// skips the reset and only shows the point picker again.
	if (select_mode == new_mode)
		{ return; }
	select_mode_reset();
	select_mode = new_mode;
	return;
	}
	public void
	toggle_calipers()
	{ //toggle from calipers_auto menu button
	if (select_mode == SelectType.Calipers)
		{
		select_mode_reset();
		return;
		}

	LLPointD ll = new LLPointD(
		Background.orientation.clat,
		Background.orientation.clon
		);

	select_calipers( Meshing.ll_to_xyz(ll) );

	return;
	}
	public void
	toggle_marks()
	{
	var last_mode = select_mode;
	if (select_mode == SelectType.Points)
		{
		select_mode_reset();
		return;
		}
	select_points();
	}
	public void
	toggle_route()
	{
	var last_mode = select_mode;
	if (select_mode == SelectType.Route)
		select_mode_reset();
	else
		select_route();
	}
	//===
	public void
	select_calipers( Vector3d loc )
	{ //current position, or long touch
	select_mode_switch(SelectType.Calipers);
	touch_move.move_thing_3d(
		touch_move.loc_as_ll(loc),
		loc
		);
	return;
	}
	public void
	select_popup( Vector3d loc )
	{
	select_mode_switch(SelectType.Select);
	LLPointD ll = SceneController.geometric3D_to_ll( loc );
	touch_move.move_thing_3d(
			touch_move.loc_as_ll(loc),
			loc
			);
	return;
	}
	public void
	select_points()
	{
	select_mode_switch(SelectType.Points);
	ExtraUI.instance.show_pointpicker();
	return;
	}
	public void
	select_route()
	{
	select_mode_switch(SelectType.Route);
	ExtraUI.instance.show_routepicker();
	return;
	}
	public void
	select_store_location( Vector2 location, Vector3d loc )
	{
	stored_location = location;
	stored_loc = loc;
	}
	public void //used when restoring
	plain_set_mode( SelectType type )
	{
	// Sets the mode without the reset, so no menus are hidden and no picker is shown.
	select_mode = type;
	}

} //end of class TouchSelect
}
