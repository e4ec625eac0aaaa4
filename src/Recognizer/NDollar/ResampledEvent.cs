/*
 * Handler signature for progress reports, taking a source and ProgressEventArgs.
 */
namespace Recognizer.NDollar
{
	public delegate void ProgressEventHandler(object source, ProgressEventArgs e);
}
