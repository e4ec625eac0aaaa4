/*
 * Resolves property names to objects that expose read and write blocks. propertyWithName keeps a
 * cache that is built lazily. On a miss, it asks staticIndexWithName for the name's position in
 * AV._staticStates and wraps that entry in a POPStaticAnimatableProperty, whose blocks forward to
 * the entry. The other subclasses expose no blocks.
 */
using CoreGraphics;

using CoreAnimation;



using System.Collections.Generic;



namespace LordaRel.IOSLib
{
	public abstract  class POPAnimatableProperty
	{
		/// <summary>
		/// Sentinel returned by staticIndexWithName when no entry has the name.
		/// </summary>
		public const uint NotFound = uint.MaxValue;

		static Dictionary<string, POPAnimatableProperty> _propertyDict = null;

		public float threshold;

		public abstract pop_animatable_read_block readBlock { get; }

		public abstract pop_animatable_write_block writeBlock { get; } 

		protected POPAnimatableProperty()
		{
		}

		public static POPAnimatableProperty PropertyWithName(string name)
		{
			return propertyWithName (name, null);
		}

		public static POPAnimatableProperty propertyWithName(string aName, object aBlock){
			POPAnimatableProperty p = null;
			if (_propertyDict == null) {
				_propertyDict = new Dictionary<string, POPAnimatableProperty> (10);
			}

			// A cached name returns the same instance on every call, so all animations on one name
			// share one property object.
			if (_propertyDict.ContainsKey (aName)) {
				return _propertyDict [aName];
			} else {
				uint i = POPStaticAnimatableProperty.staticIndexWithName(aName);
				// An unknown name returns null and is not cached, so the lookup is retried next
				// time and succeeds once the AV add_props_ method that registers it has run.
				if (i != POPAnimatableProperty.NotFound) {
					POPStaticAnimatableProperty s = new POPStaticAnimatableProperty();
					s._state = AV._staticStates [(int)i];

					_propertyDict [aName] = s;
					p = s;

				}
				return p;
			}
		}
	
	}

	public class POPStaticAnimatableProperty : POPAnimatableProperty  {

		public POPStaticAnimatablePropertyState _state;

		public POPStaticAnimatableProperty () {
		}

		public override pop_animatable_read_block readBlock   {get{ 
				return _state.readBlock; }
		}

		public override pop_animatable_write_block writeBlock  {get{ 
				return _state.writeBlock;}
		}

		public static uint staticIndexWithName(string aName){
			List<POPStaticAnimatablePropertyState> list = AV._staticStates;

			// Linear scan in registration order; the first entry with an equal name wins.
			for (uint i = 0; i < list.Count; i++) {
				if (list [(int)i].name == aName) {
					return i;
				}
			}

			return POPAnimatableProperty.NotFound;  
		}
	}

	public class POPConcreteAnimatableProperty : POPAnimatableProperty {

		public POPConcreteAnimatableProperty(){
			
		}

		public override pop_animatable_read_block readBlock    { 
			get{ 
				return null;
			}
		}

		public override pop_animatable_write_block writeBlock { 
			get{ 
				return null;
			}
		}
	}

	public class POPMutableAnimatableProperty: POPAnimatableProperty {

		public POPMutableAnimatableProperty () {
		}

		public override pop_animatable_read_block readBlock    { 
			get{ 
				
				return null;
			}
		}

		public override pop_animatable_write_block writeBlock { 
			get{ 
				return null;
			} 
		}
	}

	class POPPlaceholderAnimatableProperty: POPAnimatableProperty {

		public POPPlaceholderAnimatableProperty () {
		}

		public override pop_animatable_read_block readBlock    {
			get{ 
				return null;
			}
		}

		public override pop_animatable_write_block writeBlock { 
			get{ 
				return null;
			} 
		}
	}


}
