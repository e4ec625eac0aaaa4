using OpenTK;

namespace LordaRel.C2D
{
	/// <summary>
	/// Keeps the last event of each finger. GetState reports every finger once; a released finger
	/// is dropped after it has been reported and a pressed one then counts as moved.
	/// </summary>
	public class TouchPanelState
	{
		TouchCollection touches = new TouchCollection ();
		TouchPanelCapabilities capabilities;

		public TouchCollection GetState ()
		{
			var ret = new TouchCollection ();
			ret.AddRange (touches);
			touches.RemoveAll (t => t.State == TouchLocationState.Released);
			for (int i = 0; i < touches.Count; i++)
				touches [i] = new TouchLocation (touches [i].Id, TouchLocationState.Moved, touches [i].Position);
			return ret;
		}

		public TouchPanelCapabilities GetCapabilities ()
		{
			capabilities.Initialize ();
			return capabilities;
		}

		// Mouse events are kept like touches.
		public void AddEvent (int id, TouchLocationState state, Vector2 position, bool isMouse)
		{
			touches.RemoveAll (t => t.Id == id);
			touches.Add (new TouchLocation (id, state, position));
		}
	}
}
