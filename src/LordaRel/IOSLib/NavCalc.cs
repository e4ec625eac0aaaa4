/*
 * Static geodesy and display helpers for LLPointD degree pairs. They give great-circle and
 * rhumb-line bearings and distances, split a segment into mesh points, and format degree-minute
 * text and a range/bearing label. Inputs are converted to radians with kDEG2RAD. Distances use
 * EARTH_RADIUS in kilometres, except calc_bd, which does the rhumb bearing and distance in one
 * pass and returns metres, the unit FormatRangeBearing's thresholds expect.
 */
using System;
using System.Linq;

using OpenTK;

namespace LordaRel.IOSLib
{
	public class NavCalc
	{
		static double kDEG2RAD = 0.01745329252;
		static double kRAD2DEG = 57.29577951308;
		static double kPI = 3.141592653589793;
		
		public NavCalc ()
		{
		}
		
		//This value is 6371 for Kilometers, and 3958.75 for Miles (R).
		static double EARTH_RADIUS = 6371f; //km
		
		/*****
		 * Calculates the bearing from P1 to P2, using a great circle drawn through them (the shortest distance between the destinations P1 and P2).
		 * @param p1 start point
		 * @param p2 end point
		 * @return bearing for P2 at P1, in degrees.
		 */
		public static double BearingGS (LLPointD p1, LLPointD p2)
		{
			double lon1 = p1.lon * kDEG2RAD;
			double lat1 = p1.lat * kDEG2RAD;
			double lon2 = p2.lon * kDEG2RAD;
			double lat2 = p2.lat * kDEG2RAD;

			// dla is the east component and right1 - right2 the north component of the starting
			// great-circle direction. The angle is atan(east/north), with the quadrant fixed by
			// ficorr.
			double dla = Math.Cos(lat2)*Math.Sin(lon2-lon1);

			double right1 = Math.Cos(lat1) * Math.Sin(lat2);

			double right2 = Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(lon2 - lon1);

			double ficorr = 0;

			double angle = 0;

			// Identical points give 0. A north component of exactly zero gives 90° or 270°, chosen
			// by the sign of the east component.
			if ((dla == 0) && (right1 - right2 == 0)) {
				angle = 0;
			} else if (right1 - right2 == 0) {	
				if (dla < 0) {
					angle = Math.PI*1.5;
				} else {
					angle = Math.PI/2;
				}
			} else {
				// A negative north component adds π. Otherwise a negative east component adds 2π,
				// which keeps the result in [0, 2π). Example: east -1 and north 1 give atan(-1) =
				// -π/4, plus 2π, which is 315°.
				if (right1 - right2 < 0) {
					ficorr = Math.PI;
				} else if (dla < 0) {
					ficorr = 2*Math.PI;
				} else {
					ficorr = 0;
				}
				angle = Math.Atan(dla/(right1 - right2)) + ficorr;
			}

			angle = (angle*kRAD2DEG);
			
			return angle;
		}
			
		
		//WORKS - great circle distance in km.
		public static double DistanceGS(LLPointD p1, LLPointD p2)
		{
			double lon1 = p1.lon * kDEG2RAD;
			double lat1 = p1.lat * kDEG2RAD;
			double lon2 = p2.lon * kDEG2RAD;
			double lat2 = p2.lat * kDEG2RAD;

			// A tensor

			double dlo = Math.Sin((lat2 - lat1) / 2d);

			dlo = dlo * dlo;

			// B tensor

			double dla = Math.Sin((lon2 - lon1) / 2d);

			dla = dla * dla;

			// A/B

			double sqrt = Math.Sqrt(dlo + Math.Cos(lat2) * Math.Cos(lat1) * dla);

			// Distance

			double distancia = 2d * Math.Asin(sqrt) * EARTH_RADIUS;

			return distancia;
		}
		
		//WORKS - rhumb line version.
		//* Bearing along the rhumb line (function from: http://www.movable-type.co.uk/scripts/latlong.html)
		//* @param p1 start
		//* @param p2 end
		//* @returns heading in degrees from north.
		public static double BearingRL (LLPointD p1, LLPointD p2)
		{
			double lon1 = p1.lon * kDEG2RAD;
			double lat1 = p1.lat * kDEG2RAD;
			double lon2 = p2.lon * kDEG2RAD;
			double lat2 = p2.lat * kDEG2RAD;
			
			
			// deltasigma is the change in Mercator-projected latitude, ln tan(π/4+φ/2). The
			// bearing is atan2(Δlon, deltasigma), which lies in (-180, 180], so westward courses
			// come out negative.
			double deltasigma = Math.Log(Math.Tan(Math.PI / 4 + lat2 / 2) / Math.Tan(Math.PI / 4 + lat1 / 2));
			double deltalat   = lat2 - lat1;
			double deltalon   = lon2 - lon1;

	        double q = deltalat / deltasigma;

			double qq = (q < 1.1e-10 || Double.IsInfinity(q) || Double.IsNaN (q)) ? Math.Cos(lat1) : q;

			// if dLon over 180° take shorter rhumb across the anti-meridian:
			if (Math.Abs(deltalon) > Math.PI) {
				// Example: a Δlon of +350° becomes -(360-350) = -10°, so the course crosses the
				// antimeridian.
				deltalon = deltalon>0 ? -(2*Math.PI-deltalon) : (2*Math.PI+deltalon);
			}

			double unrounded = Math.Atan2(deltalon, deltasigma);
			double result;
			result = unrounded * kRAD2DEG;
			return result;
			
		}
		
		//works on N/S at least - slightly variable on E/W though. From http://www.movable-type.co.uk/scripts/latlong.html
		public static double DistanceRL (LLPointD p1, LLPointD p2)
		{
			double lon1 = p1.lon * kDEG2RAD;
			double lat1 = p1.lat * kDEG2RAD;
			double lon2 = p2.lon * kDEG2RAD;
			double lat2 = p2.lat * kDEG2RAD;

			// dphi = phi2−phi1
			// dpsi = ln(tan(phi2/2+π/4)/tan(phi1/2+π/4))
			// q = dphi/dpsi (E-W line gives dPsi=0, dPhi=0)

			double deltasigma = Math.Log(Math.Tan(Math.PI / 4 + lat2 / 2) / Math.Tan(Math.PI / 4 + lat1 / 2));
			double deltalat   = lat2 - lat1;
			double deltalon   = lon2 - lon1;
			
			
			double q = deltalat/deltasigma;
			
			// q = Δlat/deltasigma. Equal latitudes give 0/0, and any q below 1.1e-10, infinite or
			// NaN is replaced by cos(lat1), the east-west limit. The distance is then R·√(Δlat² +
			// q²·Δlon²).
			double qq = (q < 1.1e-10 || Double.IsInfinity(q) || Double.IsNaN (q)) ? Math.Cos(lat1) : q;
			
			// if dLon over 180° take shorter rhumb across the anti-meridian:
			if (Math.Abs(deltalon) > Math.PI) {
				deltalon = deltalon>0 ? -(2*Math.PI-deltalon) : (2*Math.PI+deltalon);
			}
			
			// distance quicker using Pythagoras var rather than
			// haversine
			
			double dist = Math.Sqrt(deltalat*deltalat + qq*qq*deltalon*deltalon) * EARTH_RADIUS;
			
			return dist;
		}
		
		/// <summary>
		/// Adds one vertex and the next index. icount is the running index carried between calls by
		/// ref.
		/// </summary>
		public static void add_point(GLMesh mesh, LLPointD pt, ref uint icount)
		{
			mesh.vertices.Add(Meshing.ll_to_xyz(pt));
			mesh.indices.Add(icount++);
		}
		public static void add_line(GLMesh mesh, LLPointD p1, LLPointD p2, ref uint icount)
		{
			mesh.vertices.Add(Meshing.ll_to_xyz(p1));
			mesh.indices.Add(icount++);
			mesh.vertices.Add(Meshing.ll_to_xyz(p2));
			mesh.indices.Add(icount++);
		}

		/// <summary>
		/// Writes p1, then, if distance is over 100 (km, matching EARTH_RADIUS), segments-1 inner
		/// points evenly spaced along the rhumb line or great circle from p1 on the given bearing,
		/// then p2. Example: 250 km gives 3 segments, with inner points at 83.3 and 166.7 km.
		/// icount is local, so indices restart at 0 on every call.
		/// </summary>
		public static void add_segment_asline(GLMesh mesh, LLPointD p1, LLPointD p2, double bearing, double distance, bool great_circle)
		{
			double srcLat = p1.lat;
			double srcLon = p1.lon;
			
			double lat1 = srcLat * kDEG2RAD;
			double lon1 = srcLon * kDEG2RAD;
			double dstLat = p2.lat;
			double dstLon = p2.lon;  
			double lat2 = dstLat * kDEG2RAD;
			double lon2 = dstLon * kDEG2RAD;  
			
			double lat, lon, dl, dp, q, s1, s2;    
			uint icount = 0;
			
			double theta = bearing*kDEG2RAD;

			add_point(mesh, p1, ref icount);

			if (distance > 100) {

				int segments = (int)(distance / 100) + 1;
				double ddd = distance / EARTH_RADIUS / segments;
				
				for (int i = 0; i < segments - 1; i++) {
					
					if (!great_circle){
						// Rhumb step: the north part of the covered angle is added to lat1. The
						// east part is divided by q_eff to turn it into longitude.
						double dist_lat = ddd * (i + 1) * Math.Cos(theta);
						double new_lat = lat1 + dist_lat;

						double dpsi = Math.Log(Math.Tan(new_lat / 2 + (Math.PI)/4) / Math.Tan(lat1 / 2 + (Math.PI)/4));
						double q_ratio = dist_lat / dpsi;

						double q_eff = (Math.Abs(dpsi) < 1.1e-10 || Double.IsInfinity(q_ratio) || Double.IsNaN (q_ratio)) ? Math.Cos(lat1) : q_ratio;

						double ww = ddd * (i + 1) * Math.Sin(theta) / q_eff;

						// A latitude past a pole folds back, so 95° becomes 85°. The longitude
						// line shifts by π, takes the remainder by 2π and shifts back, which wraps
						// values that ran past +π.
						double lat_wrapped = (Math.Abs(new_lat) > Math.PI / 2) ? (new_lat > 0 ? Math.PI - new_lat : -1 * Math.PI - new_lat) : new_lat;

						lon = (lon1 + ww + Math.PI) % (2 * Math.PI) - Math.PI;
						lat = lat_wrapped;

					}else{
						// Great-circle destination: lat = asin(sinφ1·cosδ + cosφ1·sinδ·cosθ).
						// Longitude is lon1 + atan(y/x), plus π when x < 0 to reach the right
						// quadrant.
						double dd = distance / EARTH_RADIUS * ((i + 1) / (double)segments);
					
						lat = Math.Asin(Math.Sin(lat1) * Math.Cos(dd) + Math.Cos(lat1) * Math.Sin(dd) * Math.Cos(theta));
						double y   = Math.Sin(dd) * Math.Sin(theta);
						double x   = Math.Cos(lat1) * Math.Cos(dd) - Math.Sin(lat1) * Math.Sin(dd) * Math.Cos(theta);
						

						if (x == 0) {
							lon = lon1;
						} else {
							lon = lon1 + Math.Atan(y / x);
						}
						if ( x < 0) {
							lon = lon + Math.PI;
						}

					}


					// Converted back to degrees. LLPointD takes latitude first.
					s2 = lat * kRAD2DEG;
					s1 = lon * kRAD2DEG;
							
					add_point(mesh, new LLPointD(s2, s1) , ref icount);
				}
						
			}
			add_point(mesh, p2, ref icount);

		}

		//http://www.movable-type.co.uk/scripts/latlong.html Under function ‘format’
		public static string format_lat(LLPointD pt){

			// Rounds to the nearest 1/6000°, which is 0.01 minute, before splitting, so minutes
			// are not printed as 60.00. For example -35.846088 gives "35° 50.77' S".
			var lat_degrees = Math.Round(Math.Abs(pt.lat) * 6000) / 6000;
			string lat_formatted = string.Format("{0}° {1,2:F2}' {2}", (int) lat_degrees, (double) (lat_degrees - (int) lat_degrees) * 60, pt.lat < 0 ? "S" : "N");

			return lat_formatted;
		}

		public static string format_lon(LLPointD pt){

			// Same as format_lat but for longitude, with W/E.
			var lat_degrees = Math.Round(Math.Abs(pt.lon) * 6000) / 6000;
			string lat_formatted = string.Format("{0}° {1,2:F2}' {2}", (int) lat_degrees, (double) (lat_degrees - (int) lat_degrees) * 60, pt.lon < 0 ? "W" : "E");

			return lat_formatted;

		}

		/// <summary>
		/// dist is in metres. Below 50 it shows one decimal, below 1000 whole metres, and above
		/// that nautical miles (1852 m), with one decimal below 1000 nm. For example 2500 becomes
		/// "1.3nm". The bearing is magnetic or true depending on show_magnetic, padded to three
		/// digits.
		/// </summary>
		public static string FormatRangeBearing(float dist, LLBearing bearing)
		{
			string b_txt = "";
			if (SceneController.show_magnetic)
				b_txt = String.Format("{0:000}M", bearing.magnetic_value);
			else
				b_txt = String.Format("{0:000}T", bearing.true_value);

			string r_txt;
			if (dist < 50) {
				r_txt = String.Format("{0:0.0}m @ {1}", dist, b_txt);
			}else if (dist < 1000) {
				r_txt = String.Format ("{0:0}m @ {1}", dist, b_txt);
			}else{ 

				dist = dist / 1852;

				if (dist < 1000) {
					r_txt = String.Format ("{0:0.0}nm @ {1}", dist, b_txt);
				}else{
					r_txt = String.Format ("{0:0}nm @ {1}", dist, b_txt);
				}
			}
			return r_txt;
		}

		static int xcount = 0;

		/// <summary>
		/// Same rhumb maths as BearingRL and DistanceRL, done in one pass. The bearing is moved
		/// into [0, 360) and the distance is turned from km into metres.
		/// </summary>
		public static BEARING_DIST calc_bd(LLPointD p1, LLPointD p2)
		{
			LLPointD ll1 = new LLPointD(p1.lat * kDEG2RAD, p1.lon * kDEG2RAD);
			LLPointD ll2 = new LLPointD(p2.lat * kDEG2RAD, p2.lon * kDEG2RAD);
			
			
			double deltasigma = Math.Log(Math.Tan(Math.PI / 4 + ll2.lat / 2) / Math.Tan(Math.PI / 4 + ll1.lat / 2));
			double deltalat   = ll2.lat - ll1.lat;
			double deltalon   = ll2.lon - ll1.lon;
			
			
			double q = deltalat / deltasigma;
			
			double qq = (q < 1.1e-10 || Double.IsInfinity(q) || Double.IsNaN (q)) ? Math.Cos(ll1.lat) : q;
			
			// if dLon over 180° take shorter rhumb across the anti-meridian:
			if (Math.Abs(deltalon) > Math.PI) {
				deltalon = deltalon>0 ? -(2*Math.PI-deltalon) : (2*Math.PI+deltalon);
			}
			
			double distance = Math.Sqrt(deltalat*deltalat + qq*qq*deltalon*deltalon) * EARTH_RADIUS;
			
			double brng = Math.Atan2(deltalon, deltasigma);
			double angle = brng * kRAD2DEG;

			// atan2 gives (-180, 180], so due west, -90, becomes 270.
			if (angle < 0) {
				angle = angle + 360;
			}
			
			return new BEARING_DIST() {bearing = (float)angle, dist = (float)distance * 1000};
		}

	}
}
