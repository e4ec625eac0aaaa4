// Stand-in for Foundation's NSNotificationCenter and NSNotification (iOS): named notifications sent to observers on the posting thread.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
	public partial class NSNotification : NSObject
	{
		public NSString Name { get; internal set; }
		public NSObject Object { get; internal set; }
		public NSDictionary UserInfo { get; internal set; }
	}

	public partial class NSNotificationCenter : NSObject
	{
		class Observer : NSObject
		{
			public NSString name;
			public NSObject from;
			public Action<NSNotification> handler;
		}

		static NSNotificationCenter center;
		readonly List<Observer> observers = new List<Observer> ();

		public static NSNotificationCenter DefaultCenter { get { return center ?? (center = new NSNotificationCenter ()); } }

		public NSObject AddObserver (NSString aName, Action<NSNotification> notify, NSObject fromObject)
		{
			var o = new Observer { name = aName, from = fromObject, handler = notify };
			lock (observers)
				observers.Add (o);
			return o;
		}
		public NSObject AddObserver (NSString aName, Action<NSNotification> notify) { return AddObserver (aName, notify, null); }

		public void RemoveObserver (NSObject observer)
		{
			lock (observers)
				observers.Remove (observer as Observer);
		}

		public void PostNotification (NSNotification n)
		{
			Observer[] to;
			lock (observers)
				to = observers.Where (o => (o.name == null || o.name == n.Name) && (o.from == null || o.from == n.Object)).ToArray ();
			foreach (var o in to)
				o.handler (n);
		}
		public void PostNotificationName (string aName, NSObject anObject) { PostNotificationName (aName, anObject, null); }
		public void PostNotificationName (string aName, NSObject anObject, NSDictionary aUserInfo)
		{
			PostNotification (new NSNotification { Name = new NSString (aName), Object = anObject, UserInfo = aUserInfo });
		}
	}
}
