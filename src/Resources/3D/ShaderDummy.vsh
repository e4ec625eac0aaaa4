// ShaderDummy: the test scene of OBLADOR.XGL (crosshair in vertex colours, textured triangle),
// moved up by translate.
attribute vec4 position;
attribute vec4 color;
attribute vec2 texcoord;

uniform float translate;
uniform mat4 modelViewMatrix;
uniform mat4 projectionMatrix;

varying vec4 v_color;
varying vec2 v_texcoord;

void main()
{
	v_color = color;
	v_texcoord = texcoord;
	gl_Position = projectionMatrix * modelViewMatrix * (position + vec4(0.0, translate, 0.0, 0.0));
}
