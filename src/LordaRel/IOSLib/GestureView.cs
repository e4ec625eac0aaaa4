/*
 * Draws a list of points as small filled dots joined by a polyline. Each coordinate is divided by
 * 10 and offset by 50, and Y is negated when invert is set.
 */
using System;
using System.Collections.Generic;
using Foundation;
using UIKit;
using Recognizer;
using Recognizer.NDollar;

using CoreGraphics;

namespace LordaRel.IOSLib {
  [Register("GestureView")]
public class GestureView : UIView {
  /// <summary>
  /// path1 collects the dots and path2 the connecting line. Both are rebuilt on every Draw.
  /// </summary>
  CGPath path1; 
  CGPath path2;

  public bool invert = false;

  List<PointR> pts = new List<PointR>();

  public GestureView(IntPtr p) : base(p) {
    Layer.CornerRadius = 4;
    Layer.MasksToBounds = true;
  }

  public override void Draw(CGRect rect) {
    base.Draw(rect);
    CGContext context = UIGraphics.GetCurrentContext();
    context.SetLineWidth(1);
    UIColor.Black.SetStroke();
    context.SetFillColor(UIColor.Black.CGColor);
    path1 = new CGPath();
    path2 = new CGPath();
    int inv = invert ? -1 : 1;
    var po = new CGPoint[pts.Count];
    for (int i = 0; i < pts.Count; i++) {
      PointR p = pts[i];
      // Example: the point (200, -100) maps to (70, 40), or to (70, 60) when invert is set.
      po[i] = new CGPoint((float) (p.X/10.0 + 50), (float)(inv * p.Y/10.0 + 50)); 
      path1.AddEllipseInRect(new CGRect(po[i].X - 2, po[i].Y -2 , 4, 4));
    }
    path2.AddLines(po);
    context.AddPath(path1);
    context.DrawPath(CGPathDrawingMode.FillStroke);
    context.AddPath(path2);
    context.DrawPath(CGPathDrawingMode.Stroke);
  }

  public void SetPoints(List<PointR> pts) {
    // Null input keeps the previous points. Otherwise the caller's list is kept by reference, so
    // later changes to it show on the next redraw.
    if (pts == null) return;
    this.pts = pts;
    SetNeedsDisplay();
  }
}
}
