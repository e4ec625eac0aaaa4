// Shader3D: every GLMesh (GLRenderer's program1, GLMesh.render).
// position: the vertex; offset: a sprite's anchor on the globe (zero for other meshes);
// animateType 1 fades in and 2 fades out over a second from animateStart (seconds, as timestamp).
attribute vec3 position;
attribute vec3 offset;
attribute vec2 textureCoordinates;
attribute float animateType;
attribute float animateStart;

uniform mat4 modelViewMatrix;
uniform mat4 projectionMatrix;
uniform mat4 invMatrix;
uniform float unrotate;
uniform float timestamp;

varying vec2 v_texcoord;
varying float v_fade;
varying float v_depth;

void main()
{
	vec3 p = position + offset;
	vec4 anchor;
	if (unrotate > 0.5) {
		// A sprite faces the viewer: invMatrix turns its corners back from the camera's rotation
		// and keeps their size on screen; the mesh's own scale applies to the corners, not the anchor.
		float k = length(modelViewMatrix[0].xyz);
		p = offset / k + (invMatrix * vec4(position, 0.0)).xyz;
		anchor = modelViewMatrix * vec4(offset / k, 1.0);
	}
	vec4 eye = modelViewMatrix * vec4(p, 1.0);
	if (unrotate <= 0.5)
		anchor = eye;
	v_depth = -anchor.z;

	float t = clamp(timestamp - animateStart, 0.0, 1.0);
	v_fade = 1.0;
	if (animateType > 0.5 && animateType < 1.5)
		v_fade = t;
	else if (animateType > 1.5)
		v_fade = 1.0 - t;

	v_texcoord = textureCoordinates;
	gl_Position = projectionMatrix * eye;
}
