/*
 * Frame FIN bit: More (0) continues a message and Final (1) ends it.
 */
namespace WebSocketSharp
{
	internal enum Fin : byte
	{
		More  = 0,
		Final = 1,
	}
}
