using System;
using Foundation;
using UIKit;

namespace LordaRel.IOSLib
{
	public partial class Weather
	{
		// The MetVUW rain chart of the region for a forecast hour ("06") of the latest model run
		// (00 or 12 UTC, published some 6 hours later). Null when it cannot be had.
		public static UIImage update_metvuw (OvOverlay.SOURCE source, string hour)
		{
			DateTime t = DateTime.UtcNow.AddHours (-6);
			string run = t.ToString ("yyyyMMdd") + (t.Hour < 12 ? "00" : "12");
			string region = source == OvOverlay.SOURCE.METVUW_SWP ? "swp" : "nz";
			return image_request (string.Format ("http://www.metvuw.com/forecast/{0}/rain-{1}-{0}-0{2}.png", run, region, hour));
		}

		public static UIImage update_temp (OvOverlay.SOURCE source)
		{
			return image_request ("http://weather.example/sst/pacific.png");
		}

		public static UIImage update_sf (OvOverlay.SOURCE source)
		{
			return image_request ("http://weather.example/surf/polar_hi_res.png");
		}

		static UIImage image_request (string url)
		{
			string reason;
			byte[] data = get_request (url, out reason);
			return UIImage.LoadFromData (NSData.FromArray (data));
		}
	}
}
