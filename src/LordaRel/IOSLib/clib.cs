/*
 * Declares the GL primitive, mesh kind and parameter kind enums, plus tile_spec. tile_spec names a
 * tile by source, level, x, y and version, and carries optional container/file and URL fields for
 * locating it.
 */
using System;

using OpenTK;

using CoreGraphics;
using Foundation;
using ObjCRuntime;
using UIKit;

using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace LordaRel.IOSLib {
	#region -= enums =-
	public enum GL_TYPE {GL_POINTS,GL_LINES,GL_LINE_LOOP,GL_LINE_STRIP, GL_TRIANGLES, GL_TRIANGLE_STRIP, GL_TRIANGLE_FAN}
	public enum MeshType {UNKNOWN,TRACK,OVERLAY,EARTH_TILE,CHART_TILE,CHART_OUTLINE,SIMPLE_EARTH,GRID}
	internal enum ParamType {uni,att}
	#endregion


	#region -= structs =-
	public struct tile_spec {
		public uint source;
		public uint level;
		public uint x;
		public uint y;
		public uint version;

		// avare specific
		public string container;
		public string file;
		public uint filesize;

		// online targeted
		public string url;
		public Uri uri;
	}
	#endregion
}
