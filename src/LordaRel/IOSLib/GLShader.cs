using System;
using System.IO;
using OpenTK.Graphics.ES20;
using OBLADOR;

namespace LordaRel.IOSLib
{
	/// <summary>
	/// A GLSL program built from the bundle's &lt;vshName&gt;.vsh and &lt;fshName&gt;.fsh. Attributes get
	/// their locations in the order of AddAttribute, before Link.
	/// </summary>
	public class GLShader
	{
		int program;
		int vertShader;
		int fragShader;
		int attributes = 0;

		public GLShader (string vshName, string fshName)
		{
			program = GL.CreateProgram ();
			vertShader = compile (ShaderType.VertexShader, vshName, "vsh");
			fragShader = compile (ShaderType.FragmentShader, fshName, "fsh");
			GL.AttachShader (program, vertShader);
			GL.AttachShader (program, fragShader);
		}

		int compile (ShaderType type, string name, string ext)
		{
			int shader = GL.CreateShader (type);
			string path = XEnv.PathForResource (name, ext);
			// A missing file leaves the shader uncompiled, so Link fails and the logs tell why.
			if (path == null) {
				Log.imsg ("GLShader: no {0}.{1} in the bundle", name, ext);
				return shader;
			}
			GL.ShaderSource (shader, File.ReadAllText (path));
			GL.CompileShader (shader);
			return shader;
		}

		public void AddAttribute (string name)
		{
			GL.BindAttribLocation (program, attributes++, name);
		}

		public bool Link ()
		{
			int status;
			GL.LinkProgram (program);
			GL.GetProgram (program, ProgramParameter.LinkStatus, out status);
			return status != 0;
		}

		public void Use ()
		{
			GL.UseProgram (program);
		}

		public int GetUniformIndex (string name)
		{
			return GL.GetUniformLocation (program, name);
		}

		public int GetAttributeIndex (string name)
		{
			return GL.GetAttribLocation (program, name);
		}

		public string ProgramLog ()
		{
			return GL.GetProgramInfoLog (program);
		}

		public string VertexShaderLog ()
		{
			return GL.GetShaderInfoLog (vertShader);
		}

		public string FragmentShaderLog ()
		{
			return GL.GetShaderInfoLog (fragShader);
		}
	}
}
