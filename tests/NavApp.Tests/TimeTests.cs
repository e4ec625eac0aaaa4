using System;
using FenneRo;
using FenneRo.Extensions;
using LordaRel.IOSLib;
using Xunit;

namespace NavApp.Tests
{
	public class TimeTests
	{
		[Fact]
		public void unix_seconds_round_trip_from_local_and_utc_times ()
		{
			var local = new DateTime (2016, 5, 26, 13, 41, 54, DateTimeKind.Local);
			long t = local.to_unix_date ();
			DateTime back = clib.unix_to_date (t);
			Assert.Equal (DateTimeKind.Utc, back.Kind);
			Assert.Equal (local.ToUniversalTime (), back);
			Assert.Equal (t, back.to_unix_date ());
			Assert.InRange (clib.time () - DateTime.Now.to_unix_date (), -1, 1);
		}

		[Fact]
		public void http_dates_are_rfc1123_in_gmt ()
		{
			Assert.Equal ("Thu, 01 Jan 1970 00:00:00 GMT", clib.unix_to_date (0).ToHttpDate ());
		}

		[Fact]
		public void track_marks_fall_on_the_start_of_the_local_hour ()
		{
			long t = new DateTime (2016, 5, 26, 13, 41, 54, DateTimeKind.Local).to_unix_date ();
			long h = DateUtil.hour_epoch (t);
			Assert.Equal (new DateTime (2016, 5, 26, 13, 0, 0), clib.unix_to_date (h).ToLocalTime ());
			Assert.Equal (h, DateUtil.hour_epoch (h + 3599));
		}
	}
}
