/*
 * Keeps a root MView and lists of touches. ProcessTouch empties the new, moved, ended and
 * cancelled lists before walking the collected touches, so each call starts from empty per-phase
 * lists.
 */
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics.ES11;
using LordaRel.C2D;

namespace LordaRel.IOSLib
{
	public class MTouchHandler
	{
		private List<MTouch> collectedTouches = new List<MTouch>();
		private List<MTouch> m_pTouches = new List<MTouch>();
		private Dictionary<int, MTouch> m_pTouchMap = new Dictionary<int, MTouch>();
		private MView root;
		
		public MTouchHandler(MView root)
		{
			this.root = root;
		}
	
		List<MTouch> newTouches = new List<MTouch>();
		List<MTouch> movedTouches = new List<MTouch>();
		List<MTouch> endedTouches = new List<MTouch>();
		List<MTouch> cancelledTouches = new List<MTouch>();
		
		public void ProcessTouch()
		{
			this.newTouches.Clear();
			this.movedTouches.Clear();
			this.endedTouches.Clear();
			this.cancelledTouches.Clear();

			foreach (var touch in collectedTouches)
			{
			}
		}
	}
}
