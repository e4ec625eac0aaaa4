// ShaderDummy: the vertex colour plus the texture (an attribute left disabled reads as black, or texel 0,0).
precision mediump float;

uniform sampler2D texture;

varying vec4 v_color;
varying vec2 v_texcoord;

void main()
{
	gl_FragColor = v_color + texture2D(texture, v_texcoord);
}
