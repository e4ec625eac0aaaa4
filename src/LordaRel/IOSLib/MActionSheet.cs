using OpenTK;

using CoreGraphics;
using ObjCRuntime;
using Foundation;
using UIKit;
using CoreAnimation;

using OBLADOR;

namespace LordaRel.IOSLib
{
}
