// Stand-in for iOS nib loading (UIKit): a controller's views from <name>.nib in the bundle (a small XML file), with its [Outlet]s set and [Action]s connected.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;

namespace UIKit
{
	// <nib frame="x y w h"> holds <view class=".." outlet=".." frame=".." text=".." tag=".." on=".." segments="a|b" action="name:" event=".."/>,
	// nested as the views are; text is a label's or field's text or a button's title
	internal static partial class NibLoader
	{
		const BindingFlags members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		internal static bool load (UIViewController owner, string name, NSBundle bundle)
		{
			var path = (bundle ?? NSBundle.MainBundle).PathForResource (name, "nib");
			if (path == null)
				return false;
			var root = XDocument.Load (path).Root;
			var view = new UIView (frame (root));
			owner.View = view;
			foreach (var e in root.Elements ("view"))
				add (owner, view, e);
			return true;
		}

		static CGRect frame (XElement e)
		{
			var f = ((string)e.Attribute ("frame") ?? "0 0 0 0").Split ((char[])null, StringSplitOptions.RemoveEmptyEntries).Select (s => double.Parse (s, CultureInfo.InvariantCulture)).ToArray ();
			return new CGRect (f [0], f [1], f [2], f [3]);
		}

		static void add (UIViewController owner, UIView parent, XElement e)
		{
			var v = make (owner, (string)e.Attribute ("class") ?? "UIView");
			v.Frame = frame (e);
			var text = (string)e.Attribute ("text");
			if (text != null) {
				if (v is UILabel l) l.Text = text;
				else if (v is UIButton b) b.SetTitle (text, UIControlState.Normal);
				else if (v is UITextField f) f.Text = text;
				else if (v is UITextView t) t.Text = text;
			}
			if (e.Attribute ("tag") != null)
				v.Tag = (int)e.Attribute ("tag");
			if (v is UISwitch sw && e.Attribute ("on") != null)
				sw.On = (bool)e.Attribute ("on");
			if (v is UISegmentedControl seg && e.Attribute ("segments") != null)
				foreach (var s in ((string)e.Attribute ("segments")).Split ('|'))
					seg.InsertSegment (s, seg.NumberOfSegments, false);
			parent.AddSubview (v);

			var outlet = (string)e.Attribute ("outlet");
			if (outlet != null) {
				var p = find (owner.GetType (), t => t.GetProperties (members).FirstOrDefault (q => q.Name == outlet && q.IsDefined (typeof (OutletAttribute))));
				if (p == null)
					throw new InvalidOperationException (owner.GetType ().Name + " has no outlet " + outlet);
				p.SetValue (owner, v);
			}
			var action = (string)e.Attribute ("action");
			if (action != null && v is UIControl c) {
				var m = find (owner.GetType (), t => t.GetMethods (members).FirstOrDefault (q => q.GetCustomAttribute<ActionAttribute> ()?.Selector == action));
				var ev = (string)e.Attribute ("event");
				var events = ev != null ? Enum.Parse<UIControlEvent> (ev) : c is UISwitch || c is UISegmentedControl ? UIControlEvent.ValueChanged : UIControlEvent.TouchUpInside;
				if (m != null)
					c.AddTarget ((sender, args) => m.Invoke (owner, new object[] { sender }), events);
			}
			foreach (var child in e.Elements ("view"))
				add (owner, v, child);
		}

		// the member as the class or one of its bases declares it
		static T find<T> (Type type, Func<Type, T> get) where T : class
		{
			for (var t = type; t != null; t = t.BaseType) {
				var r = get (t);
				if (r != null)
					return r;
			}
			return null;
		}

		// a UIKit view by its name, or the program's by its registered name; made as a nib makes it (from a handle when it has no plain constructor)
		static UIView make (UIViewController owner, string cls)
		{
			var type = typeof (UIView).Assembly.GetType ("UIKit." + cls)
				?? owner.GetType ().Assembly.GetTypes ().FirstOrDefault (t => t.GetCustomAttribute<RegisterAttribute> ()?.Name == cls || t.Name == cls);
			if (type == null || !typeof (UIView).IsAssignableFrom (type))
				throw new InvalidOperationException ("nib: no view class " + cls);
			if (type.GetConstructor (Type.EmptyTypes) != null)
				return (UIView)Activator.CreateInstance (type);
			return (UIView)Activator.CreateInstance (type, new object[] { new NSObject ().Handle });
		}
	}
}
