using System;
using UIKit;
using Foundation;
using CoreGraphics;
using System.Collections.Generic;
using OpenTK;
using OpenGLES;
using OBLADOR;

namespace LordaRel.IOSLib
{
	public class MOldButton : MOldView
	{
		string filename;

		public MOldButton (CGRect frame, string fname) : base(frame)
		{
			filename = fname;
		}
	}
	
	public class sprite_image
	{
		public UIImage image;
		public int sprite_width;
		
		public sprite_image ()
		{
		}
	}
	
	/// <summary>
	/// Each mesh is paired with the atlas at the same index in atlasses; a new pair is appended
	/// whenever the current atlas returns no coordinates for an image.
	/// </summary>
	public class MMesh
	{
		public delegate GLMesh mesh_create_cb();
		public delegate TexAtlas atlas_create_cb();
		public List<GLMesh> meshes;
		public List<TexAtlas> atlasses;
		public GLMesh cur_mesh;
		public TexAtlas cur_atlas;
		
		public Action<float, LLBearing> status_cb;
		public Action hide_cb;

		mesh_create_cb mc_cb;
		atlas_create_cb ac_cb;

		public AtlasCoord cur_coord;
		int last_size;

		public MMesh (mesh_create_cb mc, atlas_create_cb ac)
		{
			// assign init meshes and atlasses to none, each request add_image has it's atlas returned
			meshes = new List<GLMesh> ();
			atlasses = new List<TexAtlas> ();
			mc_cb = mc;
			ac_cb = ac;
		}

		// where is a debug string only
		// on return, cur_coord is the correct coords for reference
		public void add_image (UIImage image, string where)
		{
			// set to 0 to avoid confusion
			cur_coord = null;
			
			// first attempt
			add_image_try (image);
			
			// successful?
			if (cur_coord != null) {
				// mux coords, so the storted image maps to full rect requested
				if (SceneController.flatten_atlas) {
					// With a flattened atlas the stored image covers the whole texture, so
					// atlas_coords passes x and y through unchanged.
					cur_coord.offset = new CGPoint (0, 0);
					cur_coord.size = new CGSize (1, 1);
				}
				
				return;
			}

			// replace any cur atlas with a new one
			create_mesh_atlas ();
			// The previous mesh keeps its texture built from the previous atlas; only the new pair
			// receives later images.
			Log.imsg ("MMesh new atlas nmesh={0} natlas={1} [{2}]", meshes.Count, atlasses.Count, where);
			
			if (where == "common tiles" && atlasses.Count > 1)
				Log.imsg ("Foo");

			// attempt to add image again
			add_image_try (image);
			
			return;
		}

		/// <summary>
		/// Before create_mesh_atlas has run, cur_mesh is null and cur_coord stays null, so the
		/// first add_image call always creates the first mesh and atlas.
		/// </summary>
		public void add_image_try (UIImage image)
		{
			// ignore null
			if (cur_mesh == null)
				return;
			
			// try to store texture
			cur_coord = cur_atlas.add_image (image);

			// make a texture for above atlas - only done once
			if (cur_mesh.texture == null)
				cur_mesh.texture = new GLTexture (cur_atlas);
		}

		// return coords into current texture required for x and y
		public Vector2 atlas_coords (double x, double y)
		{
			if (cur_coord != null) {
				CGPoint pos = cur_coord.offset;
				CGSize size = cur_coord.size;

				// Offset (0.25, 0.5) and size (0.25, 0.25) with x=1, y=0.5 give (0.5, 0.625).
				return new Vector2 ((float)(pos.X + size.Width * x), (float)(pos.Y + size.Height * y));
			}
			
			// if no images added, give back existing, presumably single image texture coords
			return new Vector2 ((float)x, (float)y);
		}

		public void create_mesh_atlas ()
		{
			// Mesh and atlas are appended together so both lists keep matching indexes.
			cur_mesh = mc_cb ();
			meshes.Add (cur_mesh);

			cur_atlas = ac_cb ();
			atlasses.Add (cur_atlas);

			last_size = cur_atlas.ATLAS_SZ;
		}
	}
	
	public class SceneOld : MView
	{
		public MView cmd_layer;
		public UnderChartView	under_layer;
		public ChartTableView	chart_layer;
		public OverChartView	over_layer;
		public MView	track_layer;
		public MView	marks_layer;
		public MView	vessel_layer;
		public MView	cursor_layer;
		public MView	hud_layer;

		public SceneOld () : base() 
		{
			UserInteractionEnabled = true;
			
			// speed up hit tests with minor efficiency
			SelfNoEventMatch = true;
		}

		/// <summary>
		/// UIKit draws later subviews on top and hit-tests them first, so call AddUnderViews,
		/// AddChartView, then AddOverViews to keep this stacking.
		/// </summary>
		public void AddUnderViews ()
		{
			under_layer = new UnderChartView ();
			AddSubview (under_layer);
		}
		
		public void AddChartView (ChartTableView ctv)
		{
			chart_layer = ctv;
			AddSubview (chart_layer);
		}
		
		public void AddOverViews ()
		{
			cmd_layer = new CommandView ();
			AddSubview (cmd_layer);
			
			over_layer = new OverChartView ();
			AddSubview (over_layer);
			
			track_layer = new MView();
			AddSubview (track_layer);
			
			marks_layer = new MView();
			marks_layer.child_events_only();
			AddSubview (marks_layer);
			
			vessel_layer = new MView();
			vessel_layer.child_events_only();
			AddSubview (vessel_layer);
			
			cursor_layer = new CursorView();
			AddSubview (cursor_layer);

			hud_layer = new MView();
			hud_layer.child_events_only();
			AddSubview (hud_layer);
		}
	}
}
