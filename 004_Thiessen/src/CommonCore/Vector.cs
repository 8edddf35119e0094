/*
 * Mutable 2D vector with in-place arithmetic, Euclidean distance and tolerance-based equality.
 * Every coordinate change goes through SetValues or the private setters, and each of these resets
 * the cached hash code. GetHashCode then recomputes the hash lazily from coordinates rounded to
 * PRECISION decimals. Equals accepts each coordinate within FortuneComputation.PRECISION.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using Thiessen.Core.Classic.Fortune;

namespace Thiessen.CommonCore
{
	public class Vector
	{
		private const int PRECISION = 10;
		public const double TOLERANCE = 1e-10;
		/// <summary>
		/// Zero means the hash is not computed yet, so a hash that truly equals zero is recomputed
		/// on every call.
		/// </summary>
		private int m_hashCode;
		private double m_x;
		private double m_y;

		public Vector()
		{
			InvalidateHashCode();
		}

		public Vector(double x, double y)
		{
			SetValues(x, y);
		}

		public Vector(Vector vector)
			: this(vector.X, vector.Y)
		{
		}

		[XmlIgnore]
		public double X
		{
			get
			{
				return m_x;
			}
			private set
			{
				m_x = value;
				InvalidateHashCode();
			}
		}

		[XmlIgnore]
		public double Y
		{
			get
			{
				return m_y;
			}
			private set
			{
				m_y = value;
				InvalidateHashCode();
			}
		}

		public void SetValues(double x, double y)
		{
			m_x = x;
			m_y = y;
			InvalidateHashCode();
		}

		private void InvalidateHashCode()
		{
			m_hashCode = 0;
		}

		private void RecalculateHashCode()
		{
			m_hashCode = 0;
			// Rounding first makes 1.00000000001 and 1.0 hash alike, since both round to 1.0 at
			// ten decimals.
			m_hashCode = m_hashCode ^ Math.Round(X, PRECISION).GetHashCode() ^ Math.Round(Y, PRECISION).GetHashCode();
		}

		public double SquaredLength
		{
			get
			{
				return (X * X) + (Y * Y);
			}
		}

		public void Multiply(double r)
		{
			SetValues(X * r, Y * r);
		}

		public void Add(Vector v)
		{
			SetValues(X + v.X, Y + v.Y);
		}

		/// <summary>
		/// Adds the scalar to both coordinates, so (1, 2) plus 3 gives (4, 5).
		/// </summary>
		public void Add(double d)
		{
			SetValues(X + d, Y + d);
		}

		public override string ToString()
		{
			var builder = new StringBuilder();
			// Each coordinate gets two decimals, is padded to PRECISION characters and is followed
			// by five spaces.
			builder.Append(X.ToString("F2").PadRight(PRECISION));
			builder.Append("     ");
			builder.Append(Y.ToString("F2").PadRight(PRECISION));
			builder.Append("     ");
			return builder.ToString();
		}

		public override bool Equals(object obj)
		{
			var second = obj as Vector;
			if(second == null)
			{
				return false;
			}

			if(Math.Abs(X - second.X) > FortuneComputation.PRECISION)
			{
				return false;
			}
			if(Math.Abs(Y - second.Y) > FortuneComputation.PRECISION)
			{
				return false;
			}
			return true;
		}

		public override int GetHashCode()
		{
			if(m_hashCode == 0)
			{
				RecalculateHashCode();
			}
			return m_hashCode;
		}

		public static double Dist(Vector v1, Vector v2)
		{
			return Math.Sqrt(((v1.X - v2.X) * (v1.X - v2.X)) + ((v1.Y - v2.Y) * (v1.Y - v2.Y)));
		}

		public bool WasOutExtent { get; set; }
	}
}
