/*
 * Byte order as a byte-backed enum: Little is 0 and Big is 1.
 */
namespace WebSocketSharp
{
	public enum ByteOrder : byte
	{
		Little = 0,
		Big = 1,
	}
}
