/*
 * Selection tools, plus point-count progress states for calipers and courses.
 */
namespace LordaRel.IOSLib
{
	public enum SelectType { None, Select, Calipers, Points, Route }
	public enum caliper_state {unused, one_pt, two_pt}
	public enum course_state {unused, one_pt, two_pt}
}
