/*
 * Environment helpers: a base path from the Documents folder, lookups of resources in the main
 * bundle, and checks for phone or pad idiom.
 */
using System;

using Foundation;
using OpenTK;
using CoreAnimation;

using OBLADOR;

using UIKit;


namespace OBLADOR
{
public class XEnv
{
	/// <summary>
	/// Computed once at type load; log_path appends "/Library" to it.
	/// </summary>
	public static string	path = Lib.pathonly(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments));
	public	static string	PathForResource(string file,string ext)
	{
		if (file == null) {
			Log.imsg("PathForResource: BADNESS");
		}
		// NSBundle returns null when no matching resource exists.
		string ret = NSBundle.MainBundle.PathForResource(file,ext);
		return ret;
	}
	public	static string	PathForResource(string file)
	{
		string ret = PathForResource(file,null);
		return ret;
	}
	public	static	string	log_path()
	{
		 string ret = path + "/Library";
		return ret;
	}
	public	static	bool	idiomIsPhone {
		get {
			bool ret = UIDevice.CurrentDevice.UserInterfaceIdiom == UIUserInterfaceIdiom.Phone;
			return ret;
		}
	}
	public	static	bool	idiomIsPad {
		get {
			bool ret = UIDevice.CurrentDevice.UserInterfaceIdiom == UIUserInterfaceIdiom.Pad;
			return ret;
		}
	}

}
}
