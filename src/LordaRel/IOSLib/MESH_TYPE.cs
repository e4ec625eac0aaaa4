/*
 * Four mesh categories, with UNKNOWN as the zero default.
 */
using OpenTK;
using Foundation;
using ObjCRuntime;
using UIKit;

namespace LordaRel.IOSLib
{
	#region -= enums =-
	public enum MESH_TYPE {UNKNOWN,TRACK,EARTH,CHART}
	#endregion
}
