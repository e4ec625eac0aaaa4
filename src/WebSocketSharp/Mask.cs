/*
 * Frame MASK bit: 0 for an unmasked payload, 1 for a masked one.
 */
namespace WebSocketSharp
{
	internal enum Mask : byte
	{
		Unmask = 0,
		Mask   = 1,
	}
}
