using System;
using CoreLocation;

namespace LordaRel.IOSLib
{
using System.Runtime.CompilerServices;//for CallerFilePath, etc and also ExtensionAttribute
using OpenTK;
using OBLADOR;


	public struct
LLPointD
{
	public double lat;
	public double lon;

	public
	LLPointD( double lat, double lon )
	{
	this.lat = lat;
	this.lon = lon;
	}
	public override string
	ToString()
	{
	string s = lat + "," + lon;
	return s;
	}
	public void
	normalise() //NOT very efficient - use sparingly
	{//normalise points so lat within +-90 and lon within +-180
	// Latitude is clamped, not wrapped. Longitude is shifted by 360 only once, so input must be
	// within -540 to 540.
	if (lat < -90)
		{ lat = -90; }
	if (lat >  90)
		{ lat = 90;}
	if (lon >  180) //should never be more than 360
		{ lon -= 360;}
	if (lon <  -180) //should never be more than 360
		{ lon += 360; }
	}
	public LLPointD //copy self,  rephase its copy and return the copy
	rephase( int offset )
	{
	// The struct is copied, so the original point is not changed.
	LLPointD pt = this;
	pt.lon += offset;
	return pt;
	}
} //end of class LLPointD

	public struct
LLRegion
{
	public double lat_min;
	public double lat_max;
	public double lon_min;
	public double lon_max;


	public
	LLRegion( double lat1,
		double lat2,
		double lon1,
		double lon2
		)
	:this()
	{
	constr( lat1, lat2, lon1, lon2 );
	}
	public
	LLRegion( float lat1, //can construct from floats
		float lat2,
		float lon1,
		float lon2
		)
	:this()
	{
	constr( lat1, lat2, lon1, lon2 );
	}
	void
	constr( double lat1,
		double lat2,
		double lon1,
		double lon2
		)
	{
	lat_min = Math.Min( lat1, lat2 );
	lat_max = Math.Max( lat1, lat2 );
	lon_min = lon1;
	lon_max = lon2;

	// Handles spans that cross the antimeridian. For example, 170 and -170 give 10 against 10, so
	// lon_min becomes -190 and lon_max becomes -170.
	if (lon1-lon2 > 180 && lon1 > 0 && lon2 < 0)
		{
		lon_min = lon1;
		lon_max = lon2;
		if (Math.Abs(180 - lon1) > Math.Abs(-180 - lon2))
			{ lon_max += 360; }
		else
			{ lon_min -= 360; }
		}
	else
		{
		lon_min = Math.Min( lon1, lon2 );
		lon_max = Math.Max( lon1, lon2 );
		}
	}


	public bool
	containsPoint( LLPointD pt )
	{ //assumes region already normalised
	if (pt.lat < lat_min || pt.lat > lat_max)
		{ return false; }
	// A point on the far side of the antimeridian is shifted by 360 before the compare. For
	// example, 175 tested against -190..-170 becomes -185, which is inside.
	if (lon_max > 90 && pt.lon < -90) //range too shifted
		{ pt = pt.rephase( 360 ); }
	if (lon_min < -90 && pt.lon >  90) //range too shifted
		{ pt = pt.rephase( -360 ); }

	if (pt.lon < lon_min || pt.lon > lon_max)
		{ return false; }

	return true;
	}
	public bool
	containsRegion( LLRegion r2 ) //assumes region already normalised
	{
	if (r2.lat_max < lat_min || r2.lat_min > lat_max)
		{ return false; }

	if (lon_max > 180 && r2.lon_min < 0) //range too shifted
		{ r2 = r2.rephase( 360 ); }
	if (lon_min < -180 && r2.lon_max > 0) //range too shifted
		{ r2 = r2.rephase( -360 ); }

	if (r2.lon_max < lon_min || r2.lon_min > lon_max)
		{ return false; }
	return true;
	}
	public void
	expand( LLPointD pt )
	{
	// A default all-zero region counts as empty, so the first point sets every bound.
	if (lat_max == 0 && lat_min == 0 && lon_max == 0 && lon_min == 0)
		{	//first coordinate
		lat_max = lat_min = pt.lat;
		lon_max = lon_min = pt.lon;
		return;
		}
	if (pt.lat < lat_min) { lat_min = pt.lat; }
	if (pt.lat > lat_max) { lat_max = pt.lat; }

	if (lon_max > 90 && pt.lon < -90) //range too shifted
		{ pt = pt.rephase( 360 ); }
	if (lon_min < -90 && pt.lon >  90) //range too shifted
		{ pt = pt.rephase( -360 ); }
	if (pt.lon < lon_min) { lon_min = pt.lon; }
	if (pt.lon > lon_max) { lon_max = pt.lon; }
	}
	public LLRegion //copy self,  rephase its copy and return the copy
	rephase( int offset )
	{
	LLRegion r = this;
	r.lon_min += offset;
	r.lon_max += offset;
	return r;
	}
	public override string
	ToString()
	{
	var s = String.Format(
		"lat_min={0} lat_max={1} lon_min={2} lon_max={3}",
		lat_min,
		lat_max,
		lon_min,
		lon_max
		);
	return s;
	}
} //end of class LLRegion

public class
LLBearing
{
public float true_value=0;
public float magnetic_value=0;
public float variation=0;

	public
	LLBearing( float true_bearing, LLPointD location )
	{
	true_value = normalise( true_bearing );
	variation = Chart.variation( location );
	// Magnetic bearing is true minus variation, so a true bearing of 10 with a variation of 15
	// gives 355.
	magnetic_value = normalise( true_value - variation );
	}
	public float
	normalise( float course )
	{//return significant course i.e. remove 360 'insignificant'
	// The result is in (0, 360], so 0 becomes 360. Only one wrap is applied, so the input must be
	// within (-360, 720].
	if (course <= 0) { course += 360; }
	if (course >  360) { course -= 360; }
	return course;
	}
} //end of class LLBearing
}
