/*
 * A view that, once constructed, carries a tap recognizer and a long-tap recognizer, both added by
 * gestures_init, while its HitTest override returns null for every point.
 */
using System;
using UIKit;
using CoreAnimation;//for CALayer
using CoreGraphics;//for CGPoint & CGContext


namespace LordaRel.IOSLib
{
using UIKit;
using CoreAnimation;//for CALayer
using CoreGraphics;//for CGPoint & CGContext

	public class
CommandView : MView
{
MTapGesture g1;
MLongTapGesture g2;


	public
	CommandView() 
	{
	gestures_init();
	}
	public void
	gestures_init()
	{
	g1 = new MTapGesture( (MTapGesture g) => {
		switch (g.State)
			{
			case MGestureState.Began :
				// Only the Began state sets wanted on the recognizer; Ended and any other state
				// leave it unchanged.
				g.wanted = true;
				break;
			case MGestureState.Ended :
				break;
			}
		return;
		} );
	AddGestureRecognizer( g1 );

	g2 = new MLongTapGesture( (MLongTapGesture g) => {
		Console.WriteLine("a");
		return;
		} );
	AddGestureRecognizer( g2 );
	}
	public override MView
	HitTest( CGPoint pt2D, LLPointD ptLL, double timestamp )
	{
	MView winner = null;
	return winner;
	}
} //end of class CommandView
}
