/*
 * Reserved-bit state in a frame header: Off (0) or On (1).
 */
namespace WebSocketSharp
{
	internal enum Rsv : byte
	{
		Off = 0,
		On  = 1,
	}
}
