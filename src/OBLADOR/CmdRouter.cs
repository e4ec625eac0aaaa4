/*
 * Holds the SceneController it is given and allows only one instance: once the static field is
 * set, any further construction throws.
 */
using System;
using LordaRel.IOSLib;
using FenneRo.Extensions;
using OpenTK;
using OpenTK.Graphics.ES11;

namespace OBLADOR
{
	public class CmdRouter
	{
		private SceneController sceneController;
		private static CmdRouter instance;
		
		public CmdRouter(SceneController sceneController) {
			if (instance != null) {
				throw new Exception("CmdRouter must be a singleton");
			}
			instance = this;
			this.sceneController = sceneController;
		}
	}
}
