using UIKit;
using OpenTK;
using Foundation;
using Newtonsoft.Json;

namespace LordaRel.IOSLib
{
public class Application
{
	// This is the main entry point of the application.
	static void Main (string[] args)
	{
		// Starts the UIKit run loop with the delegate class looked up by its registered name.
		UIApplication.Main (args, null, "AppDelegate");
	}
}
} // end LordaRel.IOSLib
