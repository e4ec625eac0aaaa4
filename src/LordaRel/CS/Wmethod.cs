/*
 * Enumerates HTTP and WebDAV request methods, with NONE as the zero default.
 */
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;


namespace LordaRel.CS
{
	public enum Wmethod {NONE,GET,POST,HEAD,PROPFIND,PROPPATCH,MKCOL,DELETE, PUT,COPY,MOVE,LOCK,UNLOCK,OPTIONS}
}
