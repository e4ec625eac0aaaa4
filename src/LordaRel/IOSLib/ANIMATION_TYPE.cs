namespace LordaRel.IOSLib
{
	/// <summary>
	/// Values of GLMesh.animation_type, which the shader reads per vertex with its start time:
	/// OVERLAY fades the mesh in from its upload (2, set by animate_hide2, fades it out).
	/// </summary>
	public enum ANIMATION_TYPE { OVERLAY = 1 }
}
