// Stand-in for UIKit's UIFont (iOS): a font name and point size (text is not drawn by the views).
using System;
using Foundation;

namespace UIKit
{
	public partial class UIFont : NSObject
	{
		UIFont (string name, nfloat size) { Name = name; PointSize = size; }

		public string Name { get; private set; }
		public string FamilyName { get { return Name.Split ('-') [0]; } }
		public nfloat PointSize { get; private set; }
		public nfloat LineHeight { get { return PointSize * 1.2f; } }

		public static UIFont SystemFontOfSize (nfloat size) { return new UIFont (".SFUI-Regular", size); }
		public static UIFont BoldSystemFontOfSize (nfloat size) { return new UIFont (".SFUI-Bold", size); }
		public static UIFont FromName (string name, nfloat size) { return new UIFont (name, size); }

		public override string Description { get { return Name + " " + PointSize + "pt"; } }
	}
}
