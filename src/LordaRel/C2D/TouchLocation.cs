using OpenTK;

namespace LordaRel.C2D
{
	/// <summary>
	/// One finger on the touch panel: its id, last state and position.
	/// </summary>
	public struct TouchLocation
	{
		public int Id;
		public TouchLocationState State;
		public Vector2 Position;

		public TouchLocation (int id, TouchLocationState state, Vector2 position)
		{
			Id = id;
			State = state;
			Position = position;
		}
	}
}
