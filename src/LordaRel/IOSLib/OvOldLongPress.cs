/*
 * Shows a labelled sprite at a touched or dragged position. touch_move stores the point, snapping
 * it to the nearest track point when track info is on, and scene_update swaps any old sprite for a
 * newly built one by sending remove and add requests to the Background. The sprite image shows
 * latitude and longitude plus either the nearest track point's local time or the range and bearing
 * from the vessel.
 */
using System;
using UIKit;

namespace LordaRel.IOSLib
{
using OpenTK;
using OBLADOR;


	public class
OvOldLongPress
{
	Background bg;
	LLPointD location;
	public GLMesh select_mesh;
	public Vector3d touch_location = new Vector3d();


	public
	OvOldLongPress( Background bg )
	{
	this.bg = bg;
	}
	void
	mesh_init()
	{
	GLMesh mesh = Meshing.sprite_mesh();

	mesh.texture = new GLTexture( generate_image(),
		false );

	// Gives a sprite 150 wide and 75 high, offset by (-7.5, -56.25) from the location.
	int sz = 75;
	Meshing.createSprite(
		mesh,
		location,
		new CoreGraphics.CGSize(sz*2,sz),
		new CoreGraphics.CGPoint(-0.1f*sz,-0.75f*sz)
		);

	select_mesh = mesh;
	return;
	}
	void
	mesh_reset()
	{
	if (select_mesh == null)
		{ return; }
	// The removal request is sent while select_mesh still holds the mesh it must remove, and only
	// then is the field cleared; reset_touch_location relies on this to take the sprite off
	// screen.
	bg.scene_change( new RemDrawableReq( select_mesh ) );
	select_mesh = null;
	return;
	}
	public void //triggered by user so asychronous call to bg
	scene_update()
	{
	if (select_mesh != null)
		{ mesh_reset(); }
	mesh_init();
	bg.scene_change( new AddDrawableReq( select_mesh ) );
	return;
	}


	public UIKit.UIImage generate_image()
	{
	string formatted_lat = NavCalc.format_lat( location );
	string formatted_lon = NavCalc.format_lon( location );

	BEARING_DIST bd = NavCalc.calc_bd(
		TrackingModule.tm_vessel_location(),
		location
		);

	LLBearing llb = new LLBearing(
		bd.bearing,
		location
		);
	Log.imsg("Bearing={0}T ({1}M) Dist={2}",
		llb.true_value,
		llb.magnetic_value,
		bd.dist
		);

	string l1 = "";
	string l2 = "";
	string l3;
	if (SceneController.track_info && Navigation.the_track_controller.last_nearest != null)
		{
		TrackPoint tp = Navigation.the_track_controller.last_nearest;
		DateTime dt = FenneRo.clib.unix_to_date(
			tp.timestamp2
			).ToLocalTime();
		l1 = formatted_lat;
		l2 = formatted_lon;
		l3 = string.Format("{0}",dt.ToString("HHmm dMMM"));
		}
		else
		{
		l1 = formatted_lat;
		l2 = formatted_lon;
		l3 = NavCalc.FormatRangeBearing(
			bd.dist,
			llb
			);
		}

	UIImage image = ImageUtil.select_image(
		UIImage.FromBundle("select.png"),
		l1, l2, l3
		);
	return image;
	}
	public void
	touch_move(
		Vector3d loc_3D,
		LLPointD ll,
		bool selected
		)
	{ //touch_move() is called repeatedly as the user drags
	touch_location = loc_3D;
	if (SceneController.track_info)
		{
		ll = Navigation.the_track_controller.nearest_point(
			ll
			);
		}
	location = ll;
	scene_update();
	return;
	}
	public void
	reset_touch_location()
	{
	touch_location = new Vector3d();
	mesh_reset();
	return;
	}
} //end of class OvOldLongPress
}
