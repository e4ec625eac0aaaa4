/*
 * Three track load modes: from the file start, N_TAIL or DATE_TAIL.
 */
namespace LordaRel.IOSLib
{
	public enum TRACKLOAD {FILESTART, N_TAIL, DATE_TAIL}
}
