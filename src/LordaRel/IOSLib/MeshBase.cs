using OpenTK;

using CoreGraphics;
using Foundation;
using ObjCRuntime;
using UIKit;

namespace LordaRel.IOSLib
{
}
