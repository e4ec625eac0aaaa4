// Stand-in for the $N multistroke recogniser's ProgressEventArgs (Recognizer.NDollar): the argument of ProgressEventHandler.
using System;

namespace Recognizer.NDollar
{
	public partial class ProgressEventArgs : EventArgs
	{
	}
}
