/*
 * Handler signature that receives a sender object and a NetEvent value.
 */
namespace OBLADOR
{
	public delegate void NetEventHandler(object obj, NetEvent value);
}
