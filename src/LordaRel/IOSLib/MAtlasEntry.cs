namespace LordaRel.IOSLib
{
	/// <summary>
	/// Where MAtlas.add_sprite put a sprite: its vertices in the atlas mesh and its image's cell.
	/// </summary>
	public struct MAtlasEntry
	{
		public int first_vertex;
		public int vertex_count;
		public AtlasCoord coord;
	}
}
