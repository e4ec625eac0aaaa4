/*
 * Models one cubic Bezier segment in 3D from four control points. Callers reach the points through
 * the controlPoints array and set them in place. calcLength sums the legs of the control polygon,
 * and calcSegments turns that length into a sample count. subdividerBlock returns a delegate that
 * maps a parameter t to a point, a unit tangent and a unit normal. It copies the four positions
 * when it is built, so later edits to the points do not change a delegate already handed out.
 */
using System;
using FenneRo;
using OpenTK;

namespace LordaRel.IOSLib {
    public struct BezierPoint3D {
        public Vector3 position;
        /// <summary>
        /// Returns the squared distance so callers can compare hits without a square root.
        /// </summary>
        public float hitSquareDistance(Vector3 point)
        {
            var dist = position - point;
            return Vector3.Dot(dist, dist);
        }
    }
    public class BezierSegmentModel3D {
        private BezierPoint3D[] points = new BezierPoint3D[4];
        public BezierSegmentModel3D() {

        }


        public BezierPoint3D[] controlPoints {
            get { return points; }
        }
        /// <summary>
        /// Scales the length down by 20 and grows the count slowly from a floor of 15. Length 0
        /// gives sqrt(225) = 15; length 200 gives l = 10, sqrt(60 + 225) ≈ 16.9, rounded up to 17.
        /// </summary>
        public uint calcSegments() {
            float l = (float)calcLength()/20;
            return (uint)Math.Ceiling(Math.Sqrt(l * l * 0.6 + 15.0 * 15.0));
        }
        public uint calcLength() {
            var p0 = points[0].position;
            var p1 = points[1].position;
            var p2 = points[2].position; 
            var p3 = points[3].position;
            // Control polygon length, which is never shorter than the curve itself; the result is
            // truncated to a whole number.
            float len = (p0-p1).Length +
                (p1-p2).Length + 
                (p2-p3).Length;
            return (uint)(len);
        }
        public SegmentSubdivider3D subdividerBlock() {
            var P0 = points[0].position;
            var P1 = points[1].position;
            var P2 = points[2].position;
            var P3 = points[3].position;

            SegmentSubdivider3D block = (t) => {
                SegmentSubdivision3D subdiv = new SegmentSubdivision3D();

                float iT = 1.0f - t;
                subdiv.p = new Vector3(
                    (float)(P0.X * iT * iT * iT + 3.0 * 
                        P1.X * iT * iT * t + 3.0 * 
                        P2.X * iT * t * t + P3.X * t * t * t),
                    (float)(P0.Y * iT * iT * iT + 3.0 * 
                        P1.Y * iT * iT * t + 3.0 * 
                        P2.Y * iT * t * t + P3.Y * t * t * t),
                    (float)(P0.Z * iT * iT * iT + 3.0 * 
                        P1.Z * iT * iT * t + 3.0 * 
                        P2.Z * iT * t * t + P3.Z * t * t * t)
                );
                // Analytic derivative of the cubic; for example the P1 factor 3(1 - 4t + 3t²)
                // equals 3(1-t)² - 6t(1-t).
                Vector3 derivative = new Vector3(
                    (float)(-3.0 * P0.X * iT * iT + 3.0 * 
                        P1.X * (1 - 4.0 * t + 3.0 * t * t) + 
                        3.0 * P2.X * (2.0 * t - 3.0 * t * t) + 3.0 * P3.X * t * t),
                    (float)(-3.0 * P0.Y * iT * iT + 3.0 * 
                        P1.Y * (1 - 4.0 * t + 3.0 * t * t) + 
                        3.0 * P2.Y * (2.0 * t - 3.0 * t * t) + 3.0 * P3.Y * t * t ),
                    (float)(-3.0 * P0.Z * iT * iT + 3.0 * 
                        P1.Z * (1 - 4.0 * t + 3.0 * t * t) + 
                        3.0 * P2.Z * (2.0 * t - 3.0 * t * t) + 3.0 * P3.Z * t * t )
                ); 
                // Turns the tangent's X and Y a quarter turn and keeps its Z; when Z is zero this
                // is the in-plane normal to the left of the direction of travel.
                Vector3 normal = new Vector3(
                    derivative.Y * -1,
                    derivative.X,
                    derivative.Z
                ); 
                normal.Normalize();
                subdiv.n = normal;
                derivative.Normalize();
                subdiv.t = derivative;
                     
                return subdiv;     
            };

            return block;
        }
    }   
}
