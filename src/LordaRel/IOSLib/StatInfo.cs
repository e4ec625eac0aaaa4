/*
 * Frame statistics, each held as a preformatted string.
 */
namespace LordaRel.IOSLib
{
	public struct StatInfo {
		public string draws;
		public string updateTime;
		public string renderTime;
		public string fps;
		public string extraText;
	}
}
