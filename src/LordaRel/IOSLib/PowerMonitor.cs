/*
 * Keeps the device from auto-locking while it is charging, full, or above 75% battery, unless GPS
 * is disabled. PowerMonitorStart turns on battery monitoring, attaches observers for state and
 * level changes, and evaluates once; each notification re-runs PowerMonitorUpdate.
 * PowerMonitorStop detaches the observers and re-allows sleep. Progress goes to the in-memory
 * LogLines list.
 */
using System;
using System.Collections.Generic;
using UIKit;

namespace LordaRel.IOSLib
{
	public class PowerMonitor
	{
		public PowerMonitor()
		{
		}

		/// <summary>
		/// Tokens returned by AddObserver; null means the observer is not attached.
		/// </summary>
		static Foundation.NSObject state_observer;
		static Foundation.NSObject level_observer;

		/// <summary>
		/// Detaching first makes a repeated start replace its observers instead of adding a second
		/// pair.
		/// </summary>
		public static void PowerMonitorStart()
		{
			// do before observers...
			PowerMonitorStopObserving();
			LogLine ("PowerMonitor StartMonitoring");
			// The battery level and state are reported only while monitoring is enabled, so this
			// comes before the first update.
			UIDevice.CurrentDevice.BatteryMonitoringEnabled = true;
			state_observer = Foundation.NSNotificationCenter.DefaultCenter.AddObserver(UIDevice.BatteryStateDidChangeNotification, StateChanged); 
			LogLine ("PowerMonitor State Notify ATTACH");
			level_observer = Foundation.NSNotificationCenter.DefaultCenter.AddObserver(UIDevice.BatteryLevelDidChangeNotification, LevelChanged); 
			LogLine ("PowerMonitor Level Notify ATTACH");
			PowerMonitorUpdate ();

		}
		public static void StateChanged(Foundation.NSNotification notification)
		{
			LogLine (String.Format ("PowerMonitor STATE changed to: state={0} level={1}", 
				UIDevice.CurrentDevice.BatteryState,
				UIDevice.CurrentDevice.BatteryLevel));
			PowerMonitorUpdate ();
		 }
		public static void LevelChanged(Foundation.NSNotification notification)
		{
			LogLine (String.Format ("PowerMonitor LEVEL changed to: state={0} level={1}", 
				UIDevice.CurrentDevice.BatteryState,
				UIDevice.CurrentDevice.BatteryLevel));
			PowerMonitorUpdate ();
		}
		public static void PowerMonitorStopObserving()
		{
			if (state_observer != null) {
				LogLine ("PowerMonitor State Notify DETACH");
				Foundation.NSNotificationCenter.DefaultCenter.RemoveObserver (state_observer);
				state_observer = null;
			}
			if (level_observer != null) {
				LogLine ("PowerMonitor Level Notify DETACH");
				Foundation.NSNotificationCenter.DefaultCenter.RemoveObserver (level_observer);
				level_observer = null;
			}
		}
		public static void PowerMonitorStop()
		{

			LogLine ("PowerMonitor StopMonitoring and ALLOW Device Sleep BEGIN");
			PowerMonitorStopObserving ();
			UIDevice.CurrentDevice.BatteryMonitoringEnabled = false;
			// Re-allows auto-lock even if an update had disabled it.
			UIApplication.SharedApplication.IdleTimerDisabled = false;
			LogLine ("PowerMonitor StopMonitoring and ALLOW Device Sleep END");
		}
		public static void PowerMonitorUpdate()
		{
			LogLine (String.Format ("PowerMonitor Update - BatteryState = {0}", UIDevice.CurrentDevice.BatteryState));
			LogLine (String.Format ("PowerMonitor Update - BatteryLevel = {0}", UIDevice.CurrentDevice.BatteryLevel));

			bool prevent_sleep = false;

			// Charging or full prevents sleep; on battery, only a level above 0.75 does, so 0.80
			// prevents sleep and 0.75 allows it. A level of -1, meaning unknown, allows sleep.
			if (UIDevice.CurrentDevice.BatteryState == UIDeviceBatteryState.Charging ||
				UIDevice.CurrentDevice.BatteryState == UIDeviceBatteryState.Full) {
				prevent_sleep = true;
			}
			else if (UIDevice.CurrentDevice.BatteryLevel > 0.75f) {
				prevent_sleep = true;
			}

			// Disabled GPS overrides both cases and allows sleep.
			if (SceneController.gps_disabled) {
				prevent_sleep = false;
			}


			// Skips the write and the log when the idle timer already matches.
			if (prevent_sleep == UIApplication.SharedApplication.IdleTimerDisabled)
				return;

			if (prevent_sleep) {
				UIApplication.SharedApplication.IdleTimerDisabled = true;
				LogLine ("PowerMonitor PREVENT Device Sleep ");
			} else {
				//  Allow phone to sleep
				UIApplication.SharedApplication.IdleTimerDisabled = false;
				LogLine ("PowerMonitor ALLOW Device Sleep ");
			}
		}

		/// <summary>
		/// Collects log messages in memory; the code here neither prints nor clears them.
		/// </summary>
		public static List<string> LogLines = new List<string>();


		public static void LogLine(string line) {
			LogLines.Add(line);
		}

	}
}
