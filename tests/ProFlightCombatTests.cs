using System;
using Xunit;
using Zalvazo.Branding.ProFlightCombat;
using Zalvazo.WPF_ControlLib;

namespace Zalvazo.Tests
{
	/// <summary>
	/// The ProFlightCombat skin's pure logic: the curve values it stores for the device and the
	/// response table the curve editor makes from them (through the non-WPF curve class).
	/// </summary>
	public class ProFlightCombatTests
	{
		private static CurveValues Values(ushort n)
		{
			return new CurveValues(42, AxisResponseCurve.CurveType.Linear, (ushort)(900 - n), (ushort)(800 - n), (ushort)(n + 1), (ushort)(n + 500));
		}

		/// <summary>
		/// The curve the editor graph draws for these values: UpdateCurve passes the calculator forms
		/// </summary>
		private static AxisResponseCurve Curve(CurveValues v)
		{
			return new AxisResponseCurve { Type = v.Curve, SaturationX = v.XSaturationForCalculator, SaturationY = v.YSaturationForCalculator, Deadband = v.DeadbandForCalculator, Curvature = v.CurvatureForCalculator };
		}

		[Fact]
		public void CurveValuesRoundTripOneSlot()
		{
			CurveValues written = new CurveValues(0x01020304, AxisResponseCurve.CurveType.J_Curve, 1000, 258, 7, 750);
			byte[] data = written.Serialize();
			Assert.Equal(59, data.Length);

			CurveValues read = new CurveValues();
			read.Deserialize(data);
			Assert.True(read.EqualTo(written));
			Assert.Equal(0x01020304u, read.HidId);
		}

		[Fact]
		public void CurveValuesRoundTripAllSlots()
		{
			byte[] data = new byte[59];
			for (int slot = 0; slot < 6; slot++)
				Values((ushort)(slot * 10)).Serialize(data, slot);

			for (int slot = 0; slot < 6; slot++)
			{
				CurveValues read = new CurveValues();
				read.Deserialize(data, slot);
				Assert.True(read.EqualTo(Values((ushort)(slot * 10))), "slot " + slot);
				Assert.Equal(42u, read.HidId);
			}
		}

		[Fact]
		public void CurveValuesSlotGuard()
		{
			// Slots are 0 to 5: slot 6 is refused by the guard itself, not by what it would overrun.
			ArgumentException e = Assert.Throws<ArgumentException>(() => Values(0).Serialize(new byte[59], 6));
			Assert.Equal("Maximum number of slots is: 6", e.Message);
			Assert.Throws<ArgumentException>(() => new CurveValues().Deserialize(new byte[59], 6));
		}

		[Fact]
		public void ResponseCurveDataJCurve()
		{
			// Curvature 750 is 0.5 for the calculator: output = input squared. 8 bits: one byte each.
			CurveValues v = new CurveValues(0, AxisResponseCurve.CurveType.J_Curve, 1000, 1000, 0, 750);
			byte[] data = Curve(v).GetResponseCurveData(8);
			Assert.Equal(256, data.Length);
			Assert.Equal(new byte[] { 0, 16, 64, 145, 255 }, new[] { data[0], data[64], data[128], data[192], data[255] });

			// 10 bits: two bytes each, high byte first.
			data = Curve(v).GetResponseCurveData(10);
			Assert.Equal(2048, data.Length);
			Assert.Equal(new byte[] { 1, 0, 3, 255 }, new[] { data[1024], data[1025], data[2046], data[2047] });
		}

		[Fact]
		public void ResponseCurveDataLinearWithDeadbandAndSaturation()
		{
			// Deadband 0.2, saturation at x 0.8 to y 0.6; a linear curve ignores curvature.
			CurveValues v = new CurveValues(0, AxisResponseCurve.CurveType.Linear, 800, 600, 200, 1000);
			byte[] data = Curve(v).GetResponseCurveData(8);
			Assert.Equal(new byte[] { 0, 0, 1, 77, 153, 153 }, new[] { data[0], data[51], data[52], data[128], data[204], data[255] });
		}
	}
}
