/*
 * Names three crop anchor positions: Start, Center and End.
 */
namespace LordaRel.IOSLib
{
	#region -= enums =-
	public enum CropPosition {
		Start,
		Center,
		End
	}
	#endregion
}
