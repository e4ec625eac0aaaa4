// Stand-in for CoreAnimation's CAAnimation, CAPropertyAnimation and CABasicAnimation (iOS): timed changes of a layer property, seen in the presentation layer.
using System;
using Foundation;
using iOSHost;

namespace CoreAnimation
{
	public partial class CAAnimation : NSObject
	{
		// seconds on the host's monotonic clock
		public static double CurrentMediaTime () { return MainLoop.now; }

		public double Duration { get; set; }
		public CAMediaTimingFunction TimingFunction { get; set; }
		public bool RemovedOnCompletion { get; set; } = true;

		internal double host_start;
		internal double host_duration { get { return Duration > 0 ? Duration : 0.25; } }
		internal bool host_done (double now) { return now >= host_start + host_duration; }

		// the paced fraction of the animation at now, 0 to 1
		internal double host_progress (double now)
		{
			double f = Math.Max (0, Math.Min (1, (now - host_start) / host_duration));
			return TimingFunction == null ? f : TimingFunction.host_solve (f);
		}

		internal CAAnimation host_copy () { return (CAAnimation)MemberwiseClone (); }

		internal virtual void host_apply (CALayer model, CALayer presentation, double now) { }
	}

	public partial class CAPropertyAnimation : CAAnimation
	{
		public string KeyPath { get; set; }
	}

	public partial class CABasicAnimation : CAPropertyAnimation
	{
		public NSObject From { get; set; }

		// from From (or the model value) to the model value
		internal override void host_apply (CALayer model, CALayer presentation, double now)
		{
			double f = host_progress (now);
			switch (KeyPath) {
			case "opacity":
				double a = From is NSNumber n0 ? n0.DoubleValue : model.Opacity, b = model.Opacity;
				presentation.Opacity = (float)(a + (b - a) * f);
				break;
			case "transform":
				var t0 = From is NSValue v0 ? v0.CATransform3DValue : model.Transform;
				presentation.Transform = CATransform3D.host_lerp (t0, model.Transform, f);
				break;
			case "position":
				var p0 = From is NSValue w0 ? w0.CGPointValue : model.Position;
				var p1 = model.Position;
				presentation.Position = new CoreGraphics.CGPoint (p0.X + (p1.X - p0.X) * (nfloat)f, p0.Y + (p1.Y - p0.Y) * (nfloat)f);
				break;
			}
		}
	}
}
