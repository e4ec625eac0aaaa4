/*
 * Wraps iOS display-link and Core Animation plumbing. HookupHeartbeat registers the AV property
 * sets, then builds a CADisplayLink that runs the callback on each refresh while unpaused, starts
 * it paused and adds it to the current run loop; pause toggles it after that. AniTransactionBegin
 * and AniTransactionEnd bracket one CATransaction and must be called as a pair. POPTimingFunction
 * maps a POPTimingType to a named CAMediaTimingFunction and exposes its control points.
 */
using System;

using UIKit;
using OpenTK;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace LordaRel.IOSLib
{
public static class XPOP
{
	/// <summary>
	/// Shared by HookupHeartbeat and pause; pause does nothing while this is still null.
	/// </summary>
	static CADisplayLink displayLink;
	static long lastAni;

	static public	double	time()
	{
		// Core Animation's media clock, in seconds.
		double ret = CAAnimation.CurrentMediaTime();
		return ret;
	}
	public static void HookupHeartbeat(Action cb)
	{
		AV.add_props_global();
		AV.add_props_gl();
		AV.add_props_platform();
		displayLink = CADisplayLink.Create(() => {
			if(OBLADOR.Lib.time() != lastAni)
			{
				lastAni = OBLADOR.Lib.time();
			}
			cb();
		});
		// Starts paused, so the callback does not run until pause(false) is called.
		displayLink.Paused = true;
		OBLADOR.Log.imsg("DISPLAYLINK: paused={0} (1)",displayLink.Paused);
		// Common modes keep the link firing while the run loop is tracking touches or scrolling.
		displayLink.AddToRunLoop(NSRunLoop.Current, NSRunLoop.NSRunLoopCommonModes);
	}
	public static void pause(bool paused)
	{
		if(displayLink == null) { return; }
		// Assigns and logs only on a real change, so repeated calls with the same value are
		// silent.
		if(paused != displayLink.Paused)
		{
			displayLink.Paused = paused;
			OBLADOR.Log.imsg("DISPLAYLINK: paused={0} (2)",displayLink.Paused);
		}
	}
	public	static	void	AniTransactionBegin()
	{
		CATransaction.Begin();
		// Layer property changes made before Commit apply at once instead of animating implicitly.
		CATransaction.DisableActions = true;
	}
	public	static	void	AniTransactionEnd()
	{
		CATransaction.Commit();
	}
}
	public class POPTimingFunction
	{
		CAMediaTimingFunction timingFunction;

		public POPTimingFunction (POPTimingType type)
		{
			switch (type) {
			case POPTimingType.Linear: timingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.Linear); break;
			case POPTimingType.EaseOut: timingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseOut); break;
			case POPTimingType.EaseInEaseOut: timingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseInEaseOut); break;
			case POPTimingType.Default: timingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.Default); break;
			case POPTimingType.EaseIn: timingFunction = CAMediaTimingFunction.FromName(CAMediaTimingFunction.EaseIn); break;
			// Any enum value not listed above throws instead of leaving timingFunction null.
			default: throw new NotSupportedException();

			}
		}

		public CGPoint GetControlPoint(int n)
		{
			// Core Animation defines indices 0 to 3; point 0 is (0,0) and point 3 is (1,1).
			CGPoint ret = timingFunction.GetControlPoint((nint)n);
			return ret;
		}
	}
}
