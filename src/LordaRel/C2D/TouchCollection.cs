using System.Collections.Generic;

namespace LordaRel.C2D
{
	public class TouchCollection : List<TouchLocation>
	{
	}
}
