using OpenTK;

using ObjCRuntime;
using Foundation;
using CoreGraphics;
using UIKit;

namespace Recognizer.NDollar
{
}
