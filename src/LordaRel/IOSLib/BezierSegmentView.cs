/*
 * Models a cubic Bezier curve as four control points and draws it on the globe as a textured
 * ribbon of triangles. BezierSegmentController fills the model with fixed control points built
 * from latitude and longitude values. Its scene_update creates the view on first use and hands it
 * the model. The view's update removes any earlier mesh from the shared Background scene. It then
 * samples the curve through the delegate from subdividerBlock at calcSegments + 1 evenly spaced
 * parameters, puts two edge vertices on either side of each sample along the normal, adds the new
 * mesh to the scene and sets its alpha from the navigation scale.
 */
using System;
using OpenTK;
using CoreGraphics;

namespace LordaRel.IOSLib
{
    /// <summary>
    /// Value type: reading an element out of the points array gives a copy, so any edit to it must
    /// be stored back into the array, as init_logic does.
    /// </summary>
    public struct BezierPoint
    {
        public Vector2 position;
        
        public float hitSquareDistance(Vector2 point)
        {
            // Returns the squared distance to avoid a square root, so any comparison must use a
            // squared radius: a 10-unit radius means comparing against 100.
            Vector2 delta = position - point;
            return Vector2.Dot(delta, delta);
        }
    };

    public class BezierSegmentModel {
        BezierPoint[] points = new BezierPoint[4];

        /// <summary>
        /// Hands out the model's own array, so writes through controlPoints[i] change the curve
        /// directly.
        /// </summary>
        public BezierPoint[] controlPoints {
            get {
                return points;
            }
        }
        /// <summary>
        /// The segment count grows with the curve's rough length as ceil(sqrt(0.6*(len/5)^2 +
        /// 225)), which gives at least 15 segments even at length 0. Example: len 500 gives r =
        /// 100, 0.6*10000 + 225 = 6225, sqrt about 78.9, so 79 segments.
        /// </summary>
        public uint calcSegments() {
            float len = (float) calcLength ();
            float r = len / 5.0f;
            return (uint)Math.Ceiling (Math.Sqrt (r * r * 0.6 + 15 * 15));
        }
        /// <summary>
        /// Sums the three legs of the control polygon, which is never shorter than the curve
        /// itself, and truncates the sum to a whole number.
        /// </summary>
        public uint calcLength() {
            Vector2 p0 = points [0].position;
            Vector2 p1 = points [1].position;
            Vector2 p2 = points [2].position;
            Vector2 p3 = points [3].position;

            float len = (p0 - p1).Length + (p1 - p2).Length + (p2 - p3).Length;

            return (uint)len;
        }
        /// <summary>
        /// The four positions are copied into locals here, so the returned delegate keeps this
        /// shape even if the control points change afterwards.
        /// </summary>
        public SegmentSubdivider subdividerBlock() {
            Vector2 p0 = points [0].position;
            Vector2 p1 = points [1].position;
            Vector2 p2 = points [2].position;
            Vector2 p3 = points [3].position;

            return delegate(float t) {
                // Bernstein form of the cubic with u = 1 - t: t = 0 yields p0 exactly and t = 1
                // yields p3 exactly.
                float u = 1.0f - t;
                SegmentSubdivision res;
                res = new SegmentSubdivision();
                res.p = new Vector2 (
                    (float)(p0.X * u * u * u +
                    3.0 * p1.X * u * u * t + 3.0 * p2.X * u * t * t + p3.X * t * t * t),
                    (float)(p0.Y * u * u * u + 3.0 * p1.Y * u * u * t + 3.0 * p2.Y * u * t * t + p3.Y * t * t * t));
                Vector2 drv = new Vector2 ( // ex[p0,p1,p2,p3]/dt
                    (float)(-	3.0 * p0.X * u * u +
                    3.0 * p1.X * (1.0 - 4.0 * t + 3.0 * t * t) + 3.0 * p2.X * (2.0 * t - 3.0 * t * t) + 3.0 * p3.X * t * t),
                    (float)(-	3.0 * p0.Y * u * u +
                    3.0 * p1.Y * (1.0 - 4.0 * t + 3.0 * t * t) + 3.0 * p2.Y * (2.0 * t - 3.0 * t * t) + 3.0 * p3.Y * t * t));
                Vector2 nrm = new Vector2 (-drv.Y, drv.X);	// rotate +90*
                // A unit normal lets build_mesh offset each side by exactly half of lineSize in
                // curve units.
                nrm.Normalize ();
                res.n = nrm;
                return res;
            };
        }
    }

    public class BezierSegmentController {
        public BezierSegmentView view;
        public BezierSegmentModel model;

        public BezierSegmentController() {
            model = new BezierSegmentModel ();
            init_logic ();
        }

        /// <summary>
        /// The first loop writes placeholder positions (for i = 0: x = 102.4, y = -256) and prints
        /// them, and the four assignments below then overwrite every point. X takes the converted
        /// latitude and Y the converted longitude.
        /// </summary>
        public void init_logic() {
            for(var i = 0; i < model.controlPoints.Length; ++i) {
                var p = model.controlPoints[i];
                p.position = new Vector2((float)((i + 1) * 512.0 / 5.0),
                    - (float)((((i + 1) % 3 - 1.0) * 0.25 + 0.5) * 512.0));
                model.controlPoints[i] = p;
            }
            for (var i = 0; i < model.controlPoints.Length; ++i) {
                var p = model.controlPoints[i];
                Console.WriteLine("PT:{0} {1}, {2}", i, p.position.X, p.position.Y);
            }
            float lon0 = -170f; // negative is west
            float lat0 = -20f; // negative is south

            model.controlPoints[0].position = new OpenTK.Vector2(lat_to_bez(lat0), lon_to_bez(lon0));
            model.controlPoints[1].position = new OpenTK.Vector2(lat_to_bez(lat0-5), lon_to_bez(lon0-20));
            model.controlPoints[2].position = new OpenTK.Vector2(lat_to_bez(-35), lon_to_bez(lon0-20));
            model.controlPoints[3].position = new OpenTK.Vector2(lat_to_bez(-40), lon_to_bez(lon0));
        }

        private float lon_to_bez(float lon)
        {
            float x;
            // r = 512 * 256 / 400 = 327.68, so lon -170 maps to -(-170 / 180 * 327.68), about
            // 309.5; the sign flips the axis.
            double r = 512.0 * 256/400;
            x = -(float)(lon / 180.0f * r);

            return x;
        }
        private float lat_to_bez(float lat)
        {
            float x;
            // Divides by 0.55, which the view's scale s = 0.55 undoes: -20 becomes about -36.36
            // here and returns to -20 when drawn. Longitude comes back scaled by 327.68 * 0.55 /
            // 180, about 1.0012, so -170 is drawn near -170.2.
            x = (float)((lat * 1.0 / 0.55));
            return x;
        }

        public void scene_update()
        {
            // The view is created on the first call and reused after that; every call rebuilds its
            // mesh from the model.
            if (view == null) view = new BezierSegmentView();
            view.update(model);

        }
    }

    public class BezierSegmentView : MView {
        Background bg;
        public GLMesh mesh;
        /// <summary>
        /// build_mesh refuses to append when the existing plus new vertex count would pass this
        /// limit.
        /// </summary>
        const uint VertexLimit  = 0xffffffff;
        const uint VerticesInSegment = 2;
        const uint IndiciesInSegment = 6; // 2 triangles
        public BezierSegmentModel source;
        public float lineSize = 5.0f;
        /// <summary>
        /// s maps curve coordinates back to degrees. ss widens the ribbon by that much per sample,
        /// so with 0 the width is constant. d_lat and d_lon shift the whole ribbon.
        /// </summary>
        float s = 0.55f;
        float ss = 0.0f;
        float d_lat = 0.0f;
        float d_lon = 0.0f;


        public BezierSegmentView()
            : base() {
                bg = LordaRel.IOSLib.Background.instance;
                TouchMove.listen_scale(this);
                TouchMove.listen_move(this);

            }

        public void update(BezierSegmentModel model) {
            // // CLEANUP
            if (mesh != null)
            {
                // The old mesh leaves the scene before the new one is built, so repeated updates
                // never stack ribbons.
                bg.scene_change(new RemDrawableReq(mesh));
                mesh = null;
            }
            source = model;


            mesh = new GLMesh ();
            mesh.gl_type = GL_TYPE.GL_TRIANGLES;
            mesh.texture = new GLTexture (UIKit.UIImage.FromBundle ("cal_red.png") , false);
            build_mesh (model.subdividerBlock(), model.calcSegments ());

            // Insert scene
            bg.scene_change(new AddDrawableReq(mesh));
            // Called after mesh is assigned, because calc_alpha writes mesh.Alpha.
            calc_alpha();
        }

        /// <summary>
        /// Each sample yields a pair of vertices: index lastIndex is the first edge and lastIndex +
        /// 1 the second. Each segment joins its pair to the next with the triangles (a, a+2, a+1)
        /// and (a+1, a+2, a+3). Starting from the current vertex count lets the indices follow any
        /// vertices already in the mesh. Example: 15 segments give 16 pairs, or 32 vertices, and 90
        /// indices.
        /// </summary>
        bool build_mesh( SegmentSubdivider subdivider, uint segmentsCount) {
            uint lastIndex = (uint)mesh.vertices.Count;

            if(lastIndex + (segmentsCount + 1) * VerticesInSegment > VertexLimit) {
                return false;
            }

            for(var vIndex = 0; vIndex <= segmentsCount; ++vIndex)
            {
                // calcSegments never returns less than 15, so the divisor is never zero and t runs
                // from 0 to exactly 1.
                var sp = subdivider(vIndex / (float)segmentsCount);
                Vector2 np0 = sp.p + sp.n * (-(lineSize + vIndex * ss) / 2.0f);
                // Curve X becomes latitude and curve Y becomes negated longitude, matching the
                // swapped axes set up in the controller.
                mesh.vertices.Add (Meshing.ll_to_xyz(new LLPointD(d_lat + np0.X * s, d_lon - np0.Y * s)));

                Vector2 np1 = sp.p + sp.n * ((lineSize + vIndex * ss) / 2.0f);
                mesh.vertices.Add (Meshing.ll_to_xyz(new LLPointD(d_lat + np1.X * s, d_lon - np1.Y * s)));

                // Both edges share u = 0.5 and differ only in v (0.3 and 0.7), so the ribbon
                // samples one vertical strip of the texture.
                mesh.texpts.Add (new Vector2(0.5f, 0.3f));
                mesh.texpts.Add (new Vector2(0.5f, 0.7f));
            }

            for(int i = 0; i < segmentsCount; ++i) {
                mesh.indices.Add (lastIndex);
                mesh.indices.Add (lastIndex + 2);
                mesh.indices.Add (lastIndex + 1);

                mesh.indices.Add (lastIndex + 1);
                mesh.indices.Add (lastIndex + 2);
                mesh.indices.Add (lastIndex + 3);

                lastIndex += VerticesInSegment;
            }

            mesh.mesh_dirty = true;
            return true;
        }

        public override void scale_changed(bool pinched)
        {
            calc_alpha();
        }

        public override void move_changed()
        {
        }

        private void calc_alpha()
        {
            float sd = 1000000f;
            // The alpha is recomputed from the current navigation scale after every rebuild and
            // every scale change, using bounds of 5e6 and 1e7.
            float alpha = scale_alpha_inv((float)TouchMove.instance.navigation_scale, 5 * sd, 10 * sd);
            mesh.Alpha = alpha;
        }
    }

}
