// Stand-in for Xamarin.iOS's System.nfloat: the native-size float of the iOS API (a double here).
using System.Globalization;

namespace System
{
	public partial struct nfloat : IComparable, IComparable<nfloat>, IEquatable<nfloat>, IFormattable
	{
		readonly double v;
		public nfloat (double value) { v = value; }
		public nfloat (float value) { v = value; }

		public static readonly nfloat MaxValue = new nfloat (double.MaxValue);
		public static readonly nfloat MinValue = new nfloat (double.MinValue);
		public static readonly nfloat Epsilon = new nfloat (double.Epsilon);
		public static readonly nfloat NaN = new nfloat (double.NaN);
		public static readonly nfloat PositiveInfinity = new nfloat (double.PositiveInfinity);
		public static readonly nfloat NegativeInfinity = new nfloat (double.NegativeInfinity);

		public static implicit operator nfloat (float x) { return new nfloat (x); }
		public static explicit operator nfloat (double x) { return new nfloat (x); }
		public static implicit operator nfloat (int x) { return new nfloat (x); }
		public static implicit operator nfloat (long x) { return new nfloat (x); }
		public static implicit operator nfloat (uint x) { return new nfloat (x); }
		public static implicit operator nfloat (ulong x) { return new nfloat (x); }
		public static implicit operator nfloat (short x) { return new nfloat (x); }
		public static implicit operator nfloat (ushort x) { return new nfloat (x); }
		public static implicit operator nfloat (byte x) { return new nfloat (x); }
		public static implicit operator nfloat (sbyte x) { return new nfloat (x); }
		public static implicit operator nfloat (char x) { return new nfloat (x); }
		public static explicit operator nfloat (decimal x) { return new nfloat ((double)x); }
		public static implicit operator double (nfloat x) { return x.v; }
		public static explicit operator float (nfloat x) { return (float)x.v; }
		public static explicit operator int (nfloat x) { return (int)x.v; }
		public static explicit operator long (nfloat x) { return (long)x.v; }
		public static explicit operator uint (nfloat x) { return (uint)x.v; }
		public static explicit operator ulong (nfloat x) { return (ulong)x.v; }
		public static explicit operator short (nfloat x) { return (short)x.v; }
		public static explicit operator ushort (nfloat x) { return (ushort)x.v; }
		public static explicit operator byte (nfloat x) { return (byte)x.v; }
		public static explicit operator sbyte (nfloat x) { return (sbyte)x.v; }
		public static explicit operator char (nfloat x) { return (char)x.v; }
		public static explicit operator decimal (nfloat x) { return (decimal)x.v; }

		public static nfloat operator + (nfloat a) { return a; }
		public static nfloat operator - (nfloat a) { return new nfloat (-a.v); }
		public static nfloat operator ++ (nfloat a) { return new nfloat (a.v + 1); }
		public static nfloat operator -- (nfloat a) { return new nfloat (a.v - 1); }
		public static nfloat operator + (nfloat a, nfloat b) { return new nfloat (a.v + b.v); }
		public static nfloat operator - (nfloat a, nfloat b) { return new nfloat (a.v - b.v); }
		public static nfloat operator * (nfloat a, nfloat b) { return new nfloat (a.v * b.v); }
		public static nfloat operator / (nfloat a, nfloat b) { return new nfloat (a.v / b.v); }
		public static nfloat operator % (nfloat a, nfloat b) { return new nfloat (a.v % b.v); }
		public static bool operator == (nfloat a, nfloat b) { return a.v == b.v; }
		public static bool operator != (nfloat a, nfloat b) { return a.v != b.v; }
		public static bool operator < (nfloat a, nfloat b) { return a.v < b.v; }
		public static bool operator > (nfloat a, nfloat b) { return a.v > b.v; }
		public static bool operator <= (nfloat a, nfloat b) { return a.v <= b.v; }
		public static bool operator >= (nfloat a, nfloat b) { return a.v >= b.v; }

		public static bool IsNaN (nfloat f) { return double.IsNaN (f.v); }
		public static bool IsInfinity (nfloat f) { return double.IsInfinity (f.v); }
		public static nfloat Parse (string s) { return new nfloat (double.Parse (s, CultureInfo.CurrentCulture)); }

		public int CompareTo (object o) { return o is nfloat f ? v.CompareTo (f.v) : v.CompareTo (o); }
		public int CompareTo (nfloat o) { return v.CompareTo (o.v); }
		public bool Equals (nfloat o) { return v.Equals (o.v); }
		public override bool Equals (object o) { return o is nfloat f && v.Equals (f.v); }
		public override int GetHashCode () { return v.GetHashCode (); }
		public override string ToString () { return v.ToString (); }
		public string ToString (string format) { return v.ToString (format); }
		public string ToString (IFormatProvider provider) { return v.ToString (provider); }
		public string ToString (string format, IFormatProvider provider) { return v.ToString (format, provider); }
	}
}
