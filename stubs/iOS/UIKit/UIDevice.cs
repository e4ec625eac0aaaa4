// Stand-in for UIKit's UIDevice (iOS): an iPad named after this machine, with the machine's battery (mains power: full).
using System;
using System.IO;
using System.Linq;
using Foundation;

namespace UIKit
{
	public enum UIUserInterfaceIdiom : long { Unspecified = -1, Phone, Pad, TV, CarPlay }
	public enum UIDeviceBatteryState : long { Unknown, Unplugged, Charging, Full }

	public partial class UIDevice : NSObject
	{
		static UIDevice current;
		bool monitoring;
		UIDeviceBatteryState? set_state;
		float set_level;

		public static readonly NSString BatteryStateDidChangeNotification = new NSString ("UIDeviceBatteryStateDidChangeNotification");
		public static readonly NSString BatteryLevelDidChangeNotification = new NSString ("UIDeviceBatteryLevelDidChangeNotification");

		public static UIDevice CurrentDevice { get { return current ?? (current = new UIDevice ()); } }
		public string Name { get { return Environment.MachineName; } }
		public string SystemVersion { get { return "12.4"; } }
		public UIUserInterfaceIdiom UserInterfaceIdiom { get { return UIUserInterfaceIdiom.Pad; } }

		public bool CheckSystemVersion (int major, int minor)
		{
			var v = SystemVersion.Split ('.').Select (int.Parse).ToArray ();
			return v [0] > major || (v [0] == major && v [1] >= minor);
		}

		public bool BatteryMonitoringEnabled { get { return monitoring; } set { monitoring = value; } }

		public UIDeviceBatteryState BatteryState {
			get {
				if (!monitoring)
					return UIDeviceBatteryState.Unknown;
				if (set_state.HasValue)
					return set_state.Value;
				var status = read_battery ("status");
				return status == null || status == "Full" ? UIDeviceBatteryState.Full : status == "Charging" ? UIDeviceBatteryState.Charging : UIDeviceBatteryState.Unplugged;
			}
		}

		public float BatteryLevel {
			get {
				if (!monitoring)
					return -1;
				if (set_state.HasValue)
					return set_level;
				var cap = read_battery ("capacity");
				return cap == null ? 1 : int.Parse (cap) / 100f;
			}
		}

		// the first battery of this machine, if it has one
		static string read_battery (string what)
		{
			const string dir = "/sys/class/power_supply";
			if (!Directory.Exists (dir))
				return null;
			var bat = Directory.GetDirectories (dir, "BAT*").OrderBy (d => d).FirstOrDefault ();
			var f = bat == null ? null : Path.Combine (bat, what);
			return f != null && File.Exists (f) ? File.ReadAllText (f).Trim () : null;
		}

		// the host's battery: tests set it; the observers hear of it as on the device
		public void host_set_battery (UIDeviceBatteryState state, float level)
		{
			bool state_changed = state != BatteryState, level_changed = level != BatteryLevel;
			set_state = state;
			set_level = level;
			if (!monitoring)
				return;
			if (state_changed)
				NSNotificationCenter.DefaultCenter.PostNotificationName ((string)BatteryStateDidChangeNotification, this);
			if (level_changed)
				NSNotificationCenter.DefaultCenter.PostNotificationName ((string)BatteryLevelDidChangeNotification, this);
		}
	}
}
