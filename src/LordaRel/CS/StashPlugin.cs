using System;

namespace LordaRel.CS
{
	// A stash module (default, photos, charts, stash) with no commands of its own: its files
	// go through the list, icon, deleteall and put commands of WebStash.
	public class StashPlugin : IWebStashPlugin
	{
		public override bool stash_cmds(WebStash ws, string stash_cmd)
		{
			return false;
		}

		public override object Clone()
		{
			return new StashPlugin();
		}
	}
}
