/*
 * The arithmetic of one axis response curve, free of WPF types so that it runs anywhere. An input
 * position from 0 to 1 gives an output from 0 to 1: inputs up to Deadband give 0, inputs from
 * SaturationX on give SaturationY, and in between the output climbs from 0 to SaturationY, in a
 * straight line for Linear and bent by Curvature (-1..1) for J_Curve.
 */
using System;

namespace Zalvazo.WPF_ControlLib
{
	/// <summary>
	/// One response curve and the device table made from it
	/// </summary>
	public class AxisResponseCurve
	{
		#region Curve Type Enum
		/// <summary>
		/// Stored as a byte by the skin's CurveValues, so keep the numbers
		/// </summary>
		public enum CurveType { J_Curve, Linear }
		#endregion

		#region Public Accessors
		public CurveType Type { get; set; }
		public double Deadband { get; set; }
		public double Curvature { get; set; }
		public double SaturationX { get; set; } = 1;
		public double SaturationY { get; set; } = 1;
		#endregion

		#region Public Methods
		/// <summary>
		/// The output (0..1) for an input position (0..1)
		/// </summary>
		public double Response(double x)
		{
			// Deadband first, so that a saturation at or below the deadband gives a step and
			// never a division by zero.
			if (x <= Deadband)
				return 0;
			if (x >= SaturationX)
				return SaturationY;
			double u = (x - Deadband) / (SaturationX - Deadband);
			// Curvature becomes an exponent from 1/4 to 4: 0 keeps the line straight, above 0 the
			// curve starts flat and ends steep (the J).
			if (Type == CurveType.J_Curve)
				u = Math.Pow(u, Math.Pow(4, Curvature));
			return SaturationY * u;
		}

		/// <summary>
		/// The curvature that makes a J curve pass through (x, y), kept within -1..1; the current
		/// curvature when no curvature can (outside the sloped part)
		/// </summary>
		public double CurvatureThrough(double x, double y)
		{
			double u = (x - Deadband) / (SaturationX - Deadband);
			double v = y / SaturationY;
			if (!(u > 0 && u < 1 && v > 0 && v < 1))
				return Curvature;
			return Math.Max(-1, Math.Min(1, Math.Log(Math.Log(v) / Math.Log(u), 4)));
		}

		/// <summary>
		/// The response table for an axis of bitCount bits: one output value for each of the
		/// 2^bitCount input values, each big-endian in as many bytes as bitCount needs
		/// </summary>
		public byte[] GetResponseCurveData(int bitCount)
		{
			int count = 1 << bitCount;
			int max = count - 1;
			int size = (bitCount + 7) / 8;
			byte[] data = new byte[count * size];
			for (int i = 0; i < count; i++)
			{
				long value = (long)Math.Round(Response((double)i / max) * max);
				for (int b = 0; b < size; b++)
					data[(i * size) + b] = (byte)(value >> (8 * (size - 1 - b)));
			}
			return data;
		}
		#endregion
	}
}
