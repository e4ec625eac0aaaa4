using System;

namespace LordaRel.IOSLib
{
	public partial class Geography
	{
		// The "Simple Globe" underlay: one textured mesh of the whole earth.
		public static void simple_earth_create ()
		{
			OvSimpleEarth earth = new OvSimpleEarth ();
			earth.build_mesh (false);
			earth.texture_mesh ();
			earth.mesh.mesh_upload (false);
			simple_earth = earth;
			queue.scene_change (new AddDrawableReq (earth.mesh));
		}
	}
}
