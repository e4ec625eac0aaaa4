// Stand-in for CoreAnimation's CATransaction (iOS): groups layer changes; its completion block runs once the animations added in it have ended.
using System;
using System.Collections.Generic;
using Foundation;

namespace CoreAnimation
{
	public partial class CATransaction : NSObject
	{
		class frame
		{
			public Action completion;
			public bool disable_actions;
			public double end;
		}

		[ThreadStatic] static Stack<frame> frames;

		static frame top { get { return frames != null && frames.Count > 0 ? frames.Peek () : null; } }

		public static void Begin ()
		{
			(frames ?? (frames = new Stack<frame> ())).Push (new frame { end = CAAnimation.CurrentMediaTime () });
		}

		public static void Commit ()
		{
			if (top == null)
				return;
			var f = frames.Pop ();
			if (top != null)
				top.end = Math.Max (top.end, f.end);
			if (f.completion != null)
				NSTimer.CreateScheduledTimer (Math.Max (0, f.end - CAAnimation.CurrentMediaTime ()), t => f.completion ());
		}

		public static Action CompletionBlock {
			get { return top?.completion; }
			set { if (top != null) top.completion = value; }
		}

		public static bool DisableActions {
			get { return top != null && top.disable_actions; }
			set { if (top != null) top.disable_actions = value; }
		}

		// an animation added while a transaction is open holds back its completion
		internal static void host_added (CAAnimation a)
		{
			if (top != null)
				top.end = Math.Max (top.end, a.host_start + a.host_duration);
		}
	}
}
