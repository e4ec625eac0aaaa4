/*
 * Builds one shared mesh-and-atlas object for common tiles and counts the images added to it. The
 * constructor does nothing unless SceneController.apply_common is set, and mmesh then stays null.
 * It hands MMesh two factories: one makes depth-less triangle-strip meshes, the other makes
 * texture atlases sized by GLRenderer.maxSize. It then times creating the atlas.
 */
using System;




using OpenTK;
using OpenTK.Graphics.ES20;
using OpenTK.Platform.iPhoneOS;

using Foundation;
using UIKit;

using LordaRel.XP.Dbg;

namespace LordaRel.IOSLib {
	public class CommonMesh {
		public MMesh mmesh;
		public bool owned_by_main;
		public bool dirty;
		public bool stop;

		/// <summary>
		/// Static, so the count is shared by every instance and never decreases.
		/// </summary>
		static int common_count;

		public CommonMesh() {
			if(! SceneController.apply_common) {
				return;
			}
			MMesh.mesh_create_cb mesh_cb = delegate {
				var m = new GLMesh {
					gl_type = GL_TYPE.GL_TRIANGLE_STRIP,
					also_draw_mesh = SceneController.display_triangles,
					disable_depth = true,
				};
				return m;
			};
			MMesh.atlas_create_cb atlas_cb = delegate {
				var ta = new TexAtlas(GLRenderer.maxSize);
				ta.init();
				return ta;
			};
			mmesh = new MMesh(mesh_cb, atlas_cb);

			var sw = new StopWatch();

			mmesh.create_mesh_atlas();

			OBLADOR.Log.imsg("BIG ATLAS CREATED ms={0}", sw.ElapsedMilliseconds);
		}

		public void add_tile(Action cb) {
		}

		/// <summary>
		/// Needs the constructor to have built mmesh, which happens only when apply_common is true.
		/// </summary>
		public void add_image(UIImage img) {
			mmesh.add_image(img, "common tiles");
			++common_count;
		}

		/// <summary>
		/// Becomes true once more than 200 images have been added, that is from the 201st, and logs
		/// the caller's label each time it is true.
		/// </summary>
		public static bool too_many(string where) {
			var tm = common_count > 200;
			if(tm) {
				OBLADOR.Log.imsg("TOOMANY {0} {1}", tm, where);
			}
			return tm;
		}
	}
} // LordaRel
