// Stand-in for ObjCRuntime's Selector (Xamarin.iOS): a method name, sent to the [Export]ed C# method of that name.
using System;
using System.Linq;
using System.Reflection;
using Foundation;

namespace ObjCRuntime
{
	public partial class Selector : IEquatable<Selector>
	{
		public Selector (string name) { Name = name; }

		public string Name { get; private set; }
		public IntPtr Handle { get { return (IntPtr)Name.GetHashCode (); } }

		// calls the target's method exported under this name (with the sender when it takes one argument)
		public void host_invoke (object target, object sender)
		{
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
			string plain = Name.TrimEnd (':');
			MethodInfo m = null;
			for (var t = target.GetType (); t != null && m == null; t = t.BaseType)
				m = t.GetMethods (all | BindingFlags.DeclaredOnly).FirstOrDefault (x => x.GetCustomAttribute<ExportAttribute> ()?.Selector == Name)
					?? t.GetMethods (all | BindingFlags.DeclaredOnly).FirstOrDefault (x => x.Name == plain);
			if (m == null)
				throw new MissingMethodException (target.GetType ().Name, Name);
			m.Invoke (m.IsStatic ? null : target, m.GetParameters ().Length == 0 ? null : new [] { sender });
		}

		public bool Equals (Selector o) { return o != null && o.Name == Name; }
		public override bool Equals (object o) { return Equals (o as Selector); }
		public override int GetHashCode () { return Name.GetHashCode (); }
		public override string ToString () { return Name; }
	}
}
