// Shader3D: the texture (or lineColor for untextured meshes such as lines), greyed by grayFade,
// times texAlpha and the timed fade (unless texFade says the alpha already fades); whatever lies
// deeper than clipDepth (the far side of the globe) is not drawn.
precision mediump float;

uniform sampler2D texture;
uniform bool useTexture;
uniform vec4 lineColor;
uniform float texAlpha;
uniform float texFade;
uniform float grayFade;
uniform float clipDepth;

varying vec2 v_texcoord;
varying float v_fade;
varying float v_depth;

void main()
{
	if (v_depth > clipDepth)
		discard;
	vec4 c = useTexture ? texture2D(texture, v_texcoord) : lineColor;
	float gray = dot(c.rgb, vec3(0.299, 0.587, 0.114));
	c.rgb = mix(c.rgb, vec3(gray), grayFade);
	c.a *= texAlpha * (texFade > 0.5 ? 1.0 : v_fade);
	gl_FragColor = c;
}
