namespace LordaRel.IOSLib
{
	/// <summary>
	/// Surface contract covering setup, description, triangle index count and render.
	/// </summary>
	public interface ISurface
	{
		void init();
		string description();
		int GetTriangleIndexCount();
		void render();
	}
}
