using OpenTK;

using CoreGraphics;
using ObjCRuntime;
using Foundation;
using UIKit;

namespace LordaRel.IOSLib
{
}
