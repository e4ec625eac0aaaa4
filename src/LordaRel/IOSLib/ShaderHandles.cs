/*
 * Integer GL locations for shader programs: P1 attribute and uniform handles for the main program,
 * and P2's two matrix uniforms. GLMesh.render reads the P1 handles through GLRenderer.p1_uni and
 * GLRenderer.p1_att to set uniforms and bind vertex buffers.
 */
namespace LordaRel.IOSLib
{
	public struct P1_AttributeHandles {
		public int att_position;
		public int att_offset;
		public int att_textureCoord;
		public int att_animateType;
		public int att_animateStart;
	}

	public struct P1_UniformHandles {
		public int modelViewMatrix;
		public int projectionMatrix;
		public int texture;
		public int texture2;
		public int grayFade;
		public int texFade;
		public int texAlpha;
		public int invMatrix;
		public int clipDepth;
		public int unrotate;
		public int useTexture;
		public int lineColor;
		public int timestamp;
		public int useClip;
		public int layerSize;
		public int cornerRadius;
		public int borderThickness;
	}

	public struct P2_UniformHandles {
		public int modelViewMatrix;
		public int projectionMatrix;
	}
}
