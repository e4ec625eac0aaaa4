/*
 * Payload compression, stored as a byte: None is 0 and Deflate is 1.
 */
namespace WebSocketSharp
{
	public enum CompressionMethod : byte
	{
		None    = 0,
		Deflate = 1,
	} 
}
