namespace LordaRel.C2D
{
	public class CCTouch
	{
	}
}
