/*
 * Frame opcodes: continuation, text and binary data, then the close, ping and pong controls at 0x8
 * to 0xA.
 */
namespace WebSocketSharp
{
	public enum Opcode : byte
	{
		Cont     = 0x0,
		Text     = 0x1,
		Binary   = 0x2,
		Close    = 0x8,
		Ping     = 0x9,
		Pong     = 0x0a
	}
}
