/*
 * Engine contract: initialise and rotate with a width and height, and render.
 */
namespace LordaRel.IOSLib
{
	public interface IApplicationEngine
	{
		void Init(int width, int height);
		void Rotate(int width, int height);
		void Render();
	}
}
