/*
 * Abstract base for plugins that handle stash commands on a WebStash; every subclass must override
 * Clone, because the base version throws.
 */
using System;
using FenneRo;
using OBLADOR;

namespace LordaRel.CS
{
	public abstract class IWebStashPlugin : ICloneable
	{
		public abstract bool stash_cmds(WebStash ws, string stash_cmd);

		#region ICloneable

		protected IWebStashPlugin()
		{
		}

		public virtual object Clone()
		{
			throw new Exception("Derived clases must override Clone method.");
		}

		#endregion
	}
}
