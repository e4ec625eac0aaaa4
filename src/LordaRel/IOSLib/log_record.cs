/*
 * Internal record pairing a key and a size with a log line.
 */
using System;

using LordaRel.CS;

namespace LordaRel.IOSLib
{
	#region -= _TEST =-
	internal struct log_record {
		public String key;
		public UInt32 size;
		public String logline;
	}
	#endregion
}
