using CoreGraphics;

namespace Recognizer.NDollar
{
	/// <summary>
	/// Stores a set of two double precision numbers to represent height/width
	/// </summary>
	public struct SizeR
	{
		/// <summary>
		/// An empty instance of <see cref="SizeR"/>
		/// </summary>
		public static readonly SizeR Empty;

		/// <summary>
		/// Plain double comparison is used throughout, so a size holding NaN is never equal to
		/// anything, itself included.
		/// </summary>
		private double _cx; //Horizontal
		private double _cy; //Vertical

		/// <summary>
		/// Create a new instance with the given width and height
		/// </summary>
		/// <param name="cx">The width or horizontal component</param>
		/// <param name="cy">The height or vertical component</param>
		public SizeR (double cx, double cy)
		{
			this._cx = cx;
			this._cy = cy;
		}

		/// <summary>
		/// Creates a new instance with the specified width and height
		/// </summary>
		/// <param name="sz">The component to use</param>
		public SizeR (SizeR sz)
		{
			this._cx = sz.Width;
			this._cy = sz.Height;
		}
		
		/// <summary>
		/// The value of the object in width
		/// </summary>
		public double Width {
			get { return _cx; }
			set { _cx = value; }
		}

		/// <summary>
		/// The value of the object in height
		/// </summary>
		public double Height {
			get { return _cy; }
			set { _cy = value; }
		}
	
		public static explicit operator CGSize (SizeR sz) {
			// The cast to float can lose precision, so the conversion is explicit and must be
			// written out.
			return new CGSize ((float)sz.Width, (float)sz.Height);
		}

		/// <summary>
		/// Check if two instances of <see cref="SizeR"/> are equal
		/// </summary>
		/// <param name="sz1">The left operand</param>
		/// <param name="sz2">The right operand</param>
		/// <returns>True if the instances have identical heights and widths</returns>
		public static bool operator == (SizeR sz1, SizeR sz2)
		{
			return sz1.Width == sz2.Width
                && sz1.Height == sz2.Height;
		}

		/// <summary>
		/// Check if two instances of <see cref="SizeR"/> are not equal
		/// </summary>
		/// <param name="sz1">The left operand</param>
		/// <param name="sz2">The right operand</param>
		/// <returns>False if the instances have identical heights and widths</returns>
		public static bool operator != (SizeR sz1, SizeR sz2)
		{
			return sz1.Width != sz2.Width ||
				sz1.Height != sz2.Height;
		}

		/// <summary>See <see cref="object.Equals"/></summary>
		public override bool Equals (object obj)
		{
			// Null or any other type is unequal.
			if (!(obj is SizeR))
				return false;
			var sz = (SizeR)obj;
			return Width == sz.Width
				&& Height == sz.Height;
		}

		/// <summary>See <see cref="object.GetHashCode"/></summary>
		public override int GetHashCode ()
		{
			// XOR makes swapped sizes collide: (3, 4) and (4, 3) hash alike, and any square hashes
			// to 0.
			return Width.GetHashCode () ^ Height.GetHashCode ();
		}
	}
}
