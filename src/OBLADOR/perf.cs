/*
 * Reports Stopwatch timer resolution, times a short counting loop, and keeps a lock-guarded
 * dictionary of named PerfCounter entries that stat_info turns into PERF text lines. stat_init
 * must run before stat_config, since locking a null dictionary throws; until then stat_info
 * returns an empty list and stat_dump logs nothing. Reading the lines through stat_info clears
 * every counter whose reset_on_info is set.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

namespace OBLADOR {
public static class Perf {
	static Dictionary<string, PerfCounter> stats;
	
	public static void Capability() {
	Log.imsg("Benchmark StopWatch res={0}us isHighRes={1} freq={2}", 
        (1.0f / Stopwatch.Frequency) * 1000000.0f, Stopwatch.IsHighResolution, Stopwatch.Frequency);
	}
	
	public static void Capability2() {
		double min_measurable = 1000000000.0 / Stopwatch.Frequency;
		Log.imsg("The minimum measurable time on this system is: {0} nanoseconds", min_measurable);
		
		for_loop_test1(10);
	}
	
	public static void for_loop_test1(long n)
	{
		int y = 0;
		Stopwatch sw = Stopwatch.StartNew();

		for (long step = 0; step < n; step++)
		{
			y += 1;
		}
		sw.Stop();
        Log.imsg("- For loop {0}, t= {1}", y, lib_tformat(sw));
	}
	
	public static string lib_tformat(Stopwatch sw) {
		// Converts ticks to nanoseconds; at a frequency of 10,000,000 each tick is 100 ns.
		double nanosecPerTick = (1000000000.0 / Stopwatch.Frequency);
		return "" + (sw.ElapsedTicks * nanosecPerTick) + " ns";
	}

	public static void stat_init() {
		stats = new Dictionary<string, PerfCounter>();
	}
	
	private static PerfCounter stat_new(string counter) {
		PerfCounter pc = new PerfCounter();
		// A name ending in K starts with reset_on_info off, though stat_config then sets the flag
		// it is given.
		if (counter.EndsWith("K")) // keep forever
			pc.reset_on_info = false;
		return pc;
	}
	
	public static void stat_config(string counter, bool reset, bool raw) {
		lock(stats) {
			if (!stats.ContainsKey(counter))
				stats.Add(counter, stat_new(counter));
			var pc = stats[counter];
			pc.reset_on_info = reset;
			pc.raw = raw;
		}
	}
	
	public static void stat_log(double ticks) {
		stat_log("defaultCounter", ticks);
	}
	
	public static void stat_log(string counter, double ticks) {
	}
	
	public static List<string> stat_info() {
		var ret = new List<string>();
		if (stats==null) {
			return ret;
		}
		lock(stats) {
			foreach(var k in stats.Keys) {            
				var pc = stats[k];
				double avg = pc.Avg();
				// The deviation is shown as a percent of the average.
				double stdvperc = pc.StdDeviation() * 100.0 / avg;
				string fstr = "unknown";
				if (!pc.raw) {
					// Averages above one get no decimals and smaller ones get three: avg 2.5 gives
					// F0, avg 0.4 gives F3.
					int d = avg > 1.0 ? 0 : 3;
					fstr = "val={" + "0:F"+d + "}ms ~{" + "1:0}% (" + "{2:F"+d+"}|" + "{3:F"+d+"}|" + "{4:F"+d+"}) n={5:0}"; 
				} else {
					fstr = "val={" + "0:0}t" + " ~{" + "1:0}% (" + "{2:0}|" + "{3:0}|" + "{4:0}) n={5:0}";
				}
				// The average fills both the val slot and the middle of the min|avg|max group.
				var txt = String.Format(fstr, avg, stdvperc, pc.Min, avg, pc.Max, pc.Count);
				
				var msg = String.Format("PERF: [{0}] {1}", k, txt);
					
				ret.Add(msg);
				
				if (pc.reset_on_info)
					pc.Clear();
			}
		}
		return ret;
	}
	
	public static void stat_dump() {
		var lst = stat_info();
		if (lst.Count>0) 
			Log.imsg("PERF: ---");
		foreach(var msg in lst) {
			Log.imsg( msg );
		}
	}
	
	private static double format_ticks(double ticks, bool raw) {
		if (raw) {
			return (ticks);
		} else {
			var f = Stopwatch.Frequency;
			return (ticks) * 1000.0 / f;
		}
	}

}
}
