using System.Diagnostics;

using FenneRo;

namespace LordaRel.IOSLib
{
	/// <summary>
	/// Accumulates update and render durations between stat_info calls. One shared start stamp
	/// means update and render timings must not overlap.
	/// </summary>
	public class SliceTimer
	{
		private Stopwatch m_pStopwatch;

		/// <summary>
		/// Number of frames drawn
		/// </summary>
		uint m_uTotalFrames;

		/// <summary>
		/// Accumulated time since last measure (msec)
		/// </summary>
		float m_fAccumDt;

		/// <summary>
		/// Number of draw frame since last measure
		/// </summary>
		uint m_uDrawCount;

		/// <summary>
		/// Accumulated time since last measure (msec)
		/// </summary>
		float m_fAccumDraw;

		/// <summary>
		/// Number of update frame since last measure
		/// </summary>
		uint m_uUpdateCount;

		/// <summary>
		/// Accumulated time since last measure (msec)
		/// </summary>
		float m_fAccumUpdate;

		/// <summary>
		/// General purpose starting time stamp 
		/// </summary>
		float m_fStartTime;

		public SliceTimer()
		{
			m_pStopwatch = new Stopwatch();
			m_pStopwatch.Start();
		}

		public void update_start()
		{
			m_fStartTime = (float)m_pStopwatch.Elapsed.TotalMilliseconds;
		}

		public void update_done()
		{
			m_fAccumUpdate += (float)m_pStopwatch.Elapsed.TotalMilliseconds - m_fStartTime;
			m_uUpdateCount++;
		}

		public void render_start()
		{
			m_fStartTime = (float)m_pStopwatch.Elapsed.TotalMilliseconds;
		}

		public void render_done()
		{
			m_fAccumDraw += (float)m_pStopwatch.Elapsed.TotalMilliseconds - m_fStartTime;
			m_uDrawCount++;
		}

		/// <summary>
		/// Reports the mean per-call times and then resets them. With no calls since the last
		/// report, the float division gives NaN.
		/// </summary>
		public StatInfo stat_info()
		{
			UIKit.UIDevice.CurrentDevice.BatteryMonitoringEnabled = true;

			StatInfo sinfo = new StatInfo();

			sinfo.extraText = string.Format("tot={0} refolio={1}(-{2}) rechart={3} retile={4} remesh={5} select={6} dc={7} bat={8}/{9}",
                Charting.total_ms,
                Charting.refolio_ms,
                Charting.refolio2_ms,
                Charting.rechart_ms,
                Charting.retile_ms,
                Charting.remesh_ms,
                ChartTableSelectX.select_ms,
                SceneController.dc,
                UIKit.UIDevice.CurrentDevice.BatteryState,
                UIKit.UIDevice.CurrentDevice.BatteryLevel
			);

			sinfo.draws = "??";
			sinfo.updateTime = string.Format("{0:0.000}", m_fAccumUpdate/m_uUpdateCount);
			sinfo.renderTime = string.Format("{0:0.000}", m_fAccumDraw/m_uDrawCount);
			sinfo.fps = "??";

			// Reset time counter
			m_fAccumDt = m_fAccumDraw = m_fAccumUpdate = 0;
			m_uDrawCount = m_uUpdateCount = 0;

			return sinfo;
		}
	}
}
