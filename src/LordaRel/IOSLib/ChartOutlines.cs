/*
 * Builds one line mesh holding every chart's coverage outline and draws the best-matching chart
 * highlighted. load_segments parses a text resource into per-chart specs, sorts them and joins
 * their coordinates into the static ll_pts array, recording each spec's float range in
 * n_start/n_end. load_data must run before scene_update builds the mesh from that array.
 * custom_render draws the mesh in a base colour, then redraws the matched range thicker in the
 * selection colour.
 */
using System;
using FenneRo;
using OpenTK;
using OBLADOR;
using System.Collections.Generic;
using MainSpace;
using System.IO;
using System.Globalization;



namespace LordaRel.IOSLib
{
  public class ChartOutlines
  {
    Background bg;
    public GLMesh line_mesh;

    public ChartOutlines ()
    {
      bg = Background.instance;
    }

    void mesh_init ()
    {
      var mesh = new GLMesh ();
      mesh.type = MeshType.CHART_OUTLINE;
      mesh.gl_type = GL_TYPE.GL_LINES;
      mesh.lineColor = new Vector4 (1, 0, 0, 1);
      mesh.disable_depth = true;
      mesh.custom_render = custom_render;
      line_mesh = mesh;
    }


    public void scene_update ()
    {
      if (line_mesh != null)
        bg.scene_change (new RemDrawableReq (line_mesh));
      line_mesh = null;
      mesh_init ();

      build_mesh (false);
      line_mesh.mesh_upload (false);
      Tracer.obj = line_mesh;
      bg.scene_change (new AddDrawableReq (line_mesh));

    }
	  static int npts = 0;

    public static void load_data ()
    {
      load_segments (ref ll_pts, ref npts);
    }

		/// <summary>
		/// Specs are keyed by lowercased name, and a repeated name replaces the earlier entry.
		/// </summary>
		public static Dictionary<string,outline_specs>　xspec = new Dictionary<string, outline_specs>();
		public static ChartLookup lookup = new ChartLookup();
		public static ChartLookup lookup2 = new ChartLookup();

    /// <summary>
    /// Each pair of floats becomes one vertex, so every four-value data line becomes one GL_LINES
    /// segment.
    /// </summary>
    public void build_mesh (bool test)
    {
      int step = 2;
      for (int i = 0; i < npts; i++) {

        line_mesh.vertices.Add (Meshing.ll_to_xyz (new LLPointD (ll_pts [i * step], ll_pts [i * step + 1])));
        line_mesh.indices.Add ((uint)(ushort)i);

      }
      line_mesh.use_indices = false;
      
    }



    private float prop = 0.05f;
    int rc = 0;
    bool done = false;
    /// <summary>
    /// n_start and n_end count floats, so halving them gives vertices: n_start 400 and n_end 480
    /// give c = 200 and w = 40, which is 20 segments. With no match, nothing is drawn this frame.
    /// </summary>
    public void custom_render (GLMesh mesh, FrameInfo frameInfo)
    {
      // The total vertex count is captured on the first frame, before start_offset and indexCount
      // are overwritten below.
      if (!init) {
        init = true;
        count = mesh.indexCount;
      }
      prop += 0.0001f;
      if (prop > 0.95f)
        prop = 0.05f;
      int c = (int)(count * prop);
      int w = 40;
      if ((c % 2) == 1)
        c++;
      
      ChartTableController ctc = SceneController.instance.chartTableController;

      outline_specs spec = ctc.BestMatch ();
      if (spec == null)
        return;
      c = spec.n_start / 2;
      w = (spec.n_end - spec.n_start) / 2;
      if (spec != current_sel)
        ChartTableSelectX.sel_reset ();
      current_sel = spec;



      // An empty (0, 0) range sets c to the full count, so all outlines draw once and no highlight
      // is drawn.
      if (spec.n_start == 0 && spec.n_end == 0) {
        c = count;
      }

      bool pick = ChartTableSelectX.sel_picked ();

      mesh.lineWidth = 1;
      // While a selection is picked, only the highlight is drawn. Otherwise the base passes cover
      // 0..c and c..count, which together make the whole mesh.
      if (!pick) {
        mesh.start_offset = 0;
        mesh.indexCount = c;
        mesh.lineColor = new Vector4 (0.7137255f, 0.46666667f, 0.12941177f, 1.0f);
        mesh.render (frameInfo);
      }
      
      if (c != count) {
        if (!pick) {

          mesh.start_offset = c;
          mesh.indexCount = count - c;
          mesh.lineColor = new Vector4 (0.7137255f, 0.46666667f, 0.12941177f, 1.0f);
          mesh.render (frameInfo);
        }
        // The highlight draws last, at width 5, over the base lines in the same range.
        mesh.lineWidth = 5;
        mesh.start_offset = c;
        mesh.indexCount = w;
        mesh.lineColor = ChartTableSelectX.sel_color ();
        mesh.render (frameInfo);
      }

    }

    public static void spec_complete (outline_specs spec)
    {
      spec.complete ();

      if (xspec.ContainsKey (spec.name))
        xspec.Remove (spec.name);
      xspec.Add (spec.name, spec);

      lookup.add (spec);

      if (SceneController.log_charting)
        Log.imsg ("CHART={0} segments={1}", spec.name, (spec.n_end-spec.n_start)/4);
    }

    public static outline_specs spec_start (string name)
    {
      outline_specs spec = new outline_specs ();
      spec.name = name.ToLower();
      return spec;
    }

    public static void load_segments (ref float[] ll_pts, ref int npts)
    {

      outline_specs curr_spec = null;

      int zz = 0;

      float lat_min, lat_max, lon_min, lon_max;
			List<float> bigList = new List<float> (50000);
        string line;

				// A line starting with "//" closes the open spec. If its eighth field starts with
				// "/", the last path component names the next chart, or the ninth field's
				// component does when that is BSB_ROOT.
				StreamReader sr = new StreamReader(App.resource("chart_areas.txt"));
				while((line = sr.ReadLine()) != null) {

          string[] sfpts = line.Split (", \n\r".ToCharArray (), StringSplitOptions.RemoveEmptyEntries);
          if (sfpts.Length == 0)
            continue;



          if (sfpts [0] == "//") {

            if (curr_spec != null) {
              spec_complete (curr_spec);
              curr_spec = null;
            }

            if (sfpts.Length >= 8 && sfpts [7].StartsWith ("/")) {
						string nozx = clib.fileonly (sfpts [7]);
							if (nozx == "BSB_ROOT" && sfpts.Length >= 9)
							nozx = clib.fileonly (sfpts [8]);
							curr_spec = spec_start (nozx);
              zz++;
            }
            continue;
          }
          // Only lines with exactly four numbers are data, parsed with the invariant culture. They
          // must follow a naming header, since curr_spec is null before one.
          if (sfpts.Length != 4)
            continue;

          // add ll pair
          lat_min = float.Parse (sfpts [0], CultureInfo.InvariantCulture);
          lon_min = float.Parse (sfpts [1], CultureInfo.InvariantCulture);
          lat_max = float.Parse (sfpts [2], CultureInfo.InvariantCulture);
          lon_max = float.Parse (sfpts [3], CultureInfo.InvariantCulture);
          curr_spec.expand (new LLPointD (lat_min, lon_min));
          curr_spec.expand (new LLPointD (lat_max, lon_max));
          curr_spec.Add (lat_min);
          curr_spec.Add (lon_min);
          curr_spec.Add (lat_max);
          curr_spec.Add (lon_max);



        }
        if (curr_spec != null) {
          spec_complete (curr_spec);
          curr_spec = null;
        }
        // The chart spans are laid out in sorted order, so n_start and n_end index the
        // concatenated array in that order. The last chart still open at end of file is
        // completed above and included.
        lookup.sort();
        // After sorting, each spec's floats are appended in order: a first spec with 40 floats
        // gets 0..40, and the next one starts at 40.
        foreach (outline_specs spec in lookup.chart_outlines) {
          string bname = spec.name.Replace ("nz", "NZ");
          lookup2.add (spec);
          spec.n_start = bigList.Count;
          foreach (float x in spec.list) {
            bigList.Add (x);
          }
          spec.n_end = bigList.Count;
        }


        ll_pts = bigList.ToArray ();
        npts = bigList.Count / 2;
	      lookup.loaded = true;
				lookup2.loaded = true;
				
    }

    public void remesh ()
    {
      scene_update ();
    }

    /// <summary>
    /// Returns xspec names that start with nz and contain no underscore. The names are lowercase
    /// from spec_start, so callers map nz to NZ themselves.
    /// </summary>
    public static List<string> charts ()
    {
      List<string> lst = new List<string> ();
      foreach (string name in xspec.Keys) {
        var spec = xspec [name];
        if (!spec.name.ToLower().StartsWith ("nz"))
          continue;
        if (spec.name.Contains ("_"))
          continue;
        lst.Add (name);
      }
      return lst;
    }

    static float[] ll_pts;

    bool init = false;

    int count;

    public static outline_specs current_sel;

  }
}
