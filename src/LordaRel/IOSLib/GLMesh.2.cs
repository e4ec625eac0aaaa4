using OpenTK;

using CoreGraphics;
using Foundation;
using ObjCRuntime;
using UIKit;

using LordaRel.C2D;

namespace LordaRel.IOSLib
{
}
