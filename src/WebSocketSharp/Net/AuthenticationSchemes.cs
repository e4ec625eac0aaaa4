/*
 * Flags enum of HTTP authentication schemes; the values are distinct bits, so they can be OR-ed
 * together.
 */
namespace WebSocketSharp.Net
{
	using System;

	[Flags]
	public enum AuthenticationSchemes
	{
		None      = 0,
		Digest    = 1,
		Basic     = 8,
		Anonymous = 0x8000,
	}
}
