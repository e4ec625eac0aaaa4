/*
 * Declares animation kinds, timing curves and value kinds, plus read and write delegates that move
 * an object's animatable value through a Single array.
 */
using System;

using OpenTK;

using Foundation;
using CoreGraphics;
using CoreAnimation;
using ObjCRuntime;
using UIKit;

namespace LordaRel.IOSLib
{
	#region -= pop-style animation values and blocks =-
	public enum POPAnimationType {Spring, Decay, Basic, Custom}
	public enum POPTimingType {Linear, EaseOut, EaseInEaseOut, Default, EaseIn}
	public enum POPValueType {Unknown, Integer, Float, Point, Size, Rect, AffineTransform, Transform, Range, Color}
	public delegate void pop_animatable_read_block(object obj, Single[] value);
	public delegate void pop_animatable_write_block(object obj, Single[] value);
	#endregion

}
