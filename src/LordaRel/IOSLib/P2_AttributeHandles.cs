namespace LordaRel.IOSLib
{
	/// <summary>
	/// Attribute locations for the P2 program; ShaderSimple binds none by name (see P2_UniformHandles).
	/// </summary>
	public struct P2_AttributeHandles {
	}
}
