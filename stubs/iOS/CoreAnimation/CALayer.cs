// Stand-in for CoreAnimation's CALayer (iOS): geometry, appearance, sublayers and animations by key, with the presentation layer's values mid-animation; layers are not drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace CoreAnimation
{
	public partial class CALayer : NSObject
	{
		List<CALayer> sublayers = new List<CALayer> ();
		List<KeyValuePair<string, CAAnimation>> animations = new List<KeyValuePair<string, CAAnimation>> ();

		public CALayer () { }

		public virtual CGRect Bounds { get; set; }
		public virtual CGPoint Position { get; set; }
		public virtual CGPoint AnchorPoint { get; set; } = new CGPoint (0.5f, 0.5f);
		public virtual CATransform3D Transform { get; set; } = CATransform3D.Identity;
		public virtual float Opacity { get; set; } = 1;
		public virtual bool Opaque { get; set; }
		public virtual bool MasksToBounds { get; set; }
		public virtual nfloat ContentsScale { get; set; } = 1;
		public virtual nfloat CornerRadius { get; set; }
		public virtual nfloat BorderWidth { get; set; }
		public virtual CGColor BorderColor { get; set; }
		public virtual CGColor BackgroundColor { get; set; }
		public virtual CGColor ShadowColor { get; set; }
		public virtual float ShadowOpacity { get; set; }
		public virtual nfloat ShadowRadius { get; set; } = 3;

		// the box in the superlayer that the transformed bounds take, about the anchor point at Position
		public virtual CGRect Frame {
			get {
				var b = Bounds;
				nfloat ax = AnchorPoint.X * b.Width, ay = AnchorPoint.Y * b.Height;
				var t = Transform.host_affine;
				nfloat minx = nfloat.MaxValue, miny = nfloat.MaxValue, maxx = nfloat.MinValue, maxy = nfloat.MinValue;
				foreach (var c in new [] { new CGPoint (0, 0), new CGPoint (b.Width, 0), new CGPoint (0, b.Height), new CGPoint (b.Width, b.Height) }) {
					var p = t.TransformPoint (new CGPoint (c.X - ax, c.Y - ay));
					minx = (nfloat)Math.Min (minx, p.X); maxx = (nfloat)Math.Max (maxx, p.X);
					miny = (nfloat)Math.Min (miny, p.Y); maxy = (nfloat)Math.Max (maxy, p.Y);
				}
				return new CGRect (Position.X - t.x0 + minx, Position.Y - t.y0 + miny, maxx - minx, maxy - miny);
			}
			set {
				var b = Bounds;
				Bounds = new CGRect (b.X, b.Y, value.Width, value.Height);
				Position = new CGPoint (value.X + AnchorPoint.X * value.Width, value.Y + AnchorPoint.Y * value.Height);
			}
		}

		// hierarchy
		public CALayer SuperLayer { get; private set; }

		public void InsertSublayer (CALayer layer, int index)
		{
			if (layer == null || layer == this)
				return;
			layer.RemoveFromSuperLayer ();
			sublayers.Insert (Math.Max (0, Math.Min (index, sublayers.Count)), layer);
			layer.SuperLayer = this;
		}

		public void RemoveFromSuperLayer ()
		{
			SuperLayer?.sublayers.Remove (this);
			SuperLayer = null;
		}

		// animations: each starts when added and runs on the host's clock
		public void AddAnimation (CAAnimation animation, string key)
		{
			var a = animation.host_copy ();
			a.host_start = CAAnimation.CurrentMediaTime ();
			if (key != null)
				RemoveAnimation (key);
			animations.Add (new KeyValuePair<string, CAAnimation> (key, a));
			CATransaction.host_added (a);
		}

		public void RemoveAnimation (string key) { animations.RemoveAll (e => e.Key == key); }

		public CAAnimation AnimationForKey (string key)
		{
			host_prune ();
			return animations.FirstOrDefault (e => e.Key == key).Value;
		}

		// ended animations go, unless they asked to stay
		void host_prune ()
		{
			double now = CAAnimation.CurrentMediaTime ();
			animations.RemoveAll (e => e.Value.RemovedOnCompletion && e.Value.host_done (now));
		}

		// a copy with the values on screen now: the model's, changed by the running animations
		public virtual CALayer PresentationLayer {
			get {
				host_prune ();
				var p = (CALayer)MemberwiseClone ();
				p.sublayers = new List<CALayer> (sublayers);
				p.animations = new List<KeyValuePair<string, CAAnimation>> ();
				double now = CAAnimation.CurrentMediaTime ();
				foreach (var e in animations)
					if (!e.Value.host_done (now))
						e.Value.host_apply (this, p, now);
				return p;
			}
		}

		// no implicit animations are made for layer changes
		public virtual NSObject ActionForKey (string eventKey) { return null; }

		public override string Description { get { return GetType ().Name + " frame=" + Frame + " opacity=" + Opacity; } }
	}
}
