/*
 * Holds one axis response curve: a curve type plus saturation, deadband and curvature values on a
 * 0 to 1000 scale, tagged with a HID id. The ForCalculator getters turn the stored integers into
 * fractions, and Serialize and Deserialize map the values to and from a 59-byte buffer. That
 * buffer is a 4-byte id header followed by 9-byte slots. Clone copies everything, while
 * CopyCurveValues and EqualTo deal only with the curve settings and ignore HidId.
 */
using System;
using System.IO;
using System.Linq;
using Zalvazo.Helpers;
using Zalvazo.WPF_ControlLib;

namespace Zalvazo.Branding.ProFlightCombat
{
    public class CurveValues
    {
        public CurveValues()
        {
        }

        public CurveValues(uint hidId,
                           AxisResponseCurve.CurveType curve,
                           ushort xSaturation,
                           ushort ySaturation,
                           ushort deadband,
                           ushort curvature)
        {
            HidId = hidId;
            Curve = curve;
            XSaturation = xSaturation;
            YSaturation = ySaturation;
            Deadband = deadband;
            Curvature = curvature;
        }

        /// <summary>
        /// This is the full scale for the four ushort settings, and the ForCalculator getters
        /// divide by it.
        /// </summary>
        public static readonly ushort MaxAttributeValue = 1000;

        // Attributes
        public uint HidId { get; set; }
        public ushort XSaturation { get; set; }
        public ushort YSaturation { get; set; }
        public ushort Deadband { get; set; }
        public ushort Curvature { get; set; }
        public AxisResponseCurve.CurveType Curve { get; set; }
        public double XSaturationForCalculator
        {
            // Maps 0..1000 to 0.0..1.0, so 250 gives 0.25; values above 1000 give results above 1.
            get { return (double)XSaturation / MaxAttributeValue; }
        }
        public double YSaturationForCalculator
        {
            get { return (double)YSaturation / MaxAttributeValue; }
        }
        public double DeadbandForCalculator
        {
            get { return (double)Deadband / MaxAttributeValue; }
        }
        public double CurvatureForCalculator
        {
            // Curvature is centred instead, as value / 500 - 1, so 0 gives -1, 500 gives 0 and
            // 1000 gives 1.
            get { return (double)Curvature / ((double)MaxAttributeValue / 2d) - 1d; }
        }

        private const int StorageSize = 59;
        private static readonly int SerializedSize = 9;
        private static readonly int HeaderSize = 4;
        /// <summary>
        /// Integer division gives (59 - 4) / 9 = 6. Slots 0 to 5 fill bytes 4 through 57 of the
        /// buffer.
        /// </summary>
        private static readonly int MaximumSlots = (StorageSize - HeaderSize) / SerializedSize;

        public byte[] Serialize()
        {
            // Writes into slot 0 of a new zeroed 59-byte buffer, so every byte outside the header
            // and the first slot is zero.
            return Serialize(new byte[StorageSize], 0);
        }

        public byte[] Serialize(byte[] data, int slot)
        {
            if (slot >= MaximumSlots)
                throw new ArgumentException("Maximum number of slots is: " + MaximumSlots);

            var curveData = new byte[0];

            // Each value is written as the first two bytes of its big-endian form, in the order
            // XSaturation, YSaturation, Deadband, Curvature. The curve type follows as one byte,
            // giving exactly SerializedSize bytes.
            using (var stream = new MemoryStream(SerializedSize))
            {
                curveData = XSaturation.ToBigEndianByteArray();
                stream.Write(curveData, 0, 2);
                curveData = YSaturation.ToBigEndianByteArray();
                stream.Write(curveData, 0, 2);
                curveData = Deadband.ToBigEndianByteArray();
                stream.Write(curveData, 0, 2);
                curveData = Curvature.ToBigEndianByteArray();
                stream.Write(curveData, 0, 2);
                stream.WriteByte((byte)Curve);
                curveData = stream.ToArray();
            }

            // The slot offset is HeaderSize + slot * 9, so slot 2 starts at byte 22.
            Array.Copy(curveData, 0, data, HeaderSize + (slot * SerializedSize), SerializedSize);

            // The header is rewritten on every call. When several slots share one buffer, bytes 0
            // to 3 hold the id from the last Serialize call.
            var headerData = HidId.ToByteArray(false);
            Array.Copy(headerData, 0, data, 0, HeaderSize);

            return data;
        }

        public void Deserialize(byte[] data)
        {
            Deserialize(data, 0);
        }

        public void Deserialize(byte[] data, int slot)
        {
            Deserialize(data, slot, 0);
        }

        public void Deserialize(byte[] data, int slot, int index)
        {
            if (slot >= MaximumSlots)
                throw new ArgumentException("Maximum number of slots is: " + MaximumSlots);

            // Reads back the layout written by Serialize, shifted by index. With index 10 and slot
            // 1, the curve data starts at 10 + 4 + 9 = 23 and the id is read from byte 10.
            var pos = index + HeaderSize + (slot * SerializedSize);
            const int Size = 2;

            XSaturation = data.ToUShort(pos, false);
            pos += Size;
            YSaturation = data.ToUShort(pos, false);
            pos += Size;
            Deadband = data.ToUShort(pos, false);
            pos += Size;
            Curvature = data.ToUShort(pos, false);
            pos += Size;
            // The ninth byte of the slot, after the four 2-byte values, is cast straight to the
            // curve type enum.
            Curve = (AxisResponseCurve.CurveType)data[pos];

            HidId = data.ToUInt(index, false);
        }

        /// <summary>
        /// Returns a copy of itself, including the hidId.
        /// </summary>
        public CurveValues Clone()
        {
            return new CurveValues(HidId,
                Curve,
                XSaturation,
                YSaturation,
                Deadband,
                Curvature);
        }

        /// <summary>
        /// Copies the values from this object to the passes CurveValues,
        /// it doesn't copy the hidId.
        /// </summary>
        public void CopyCurveValues(CurveValues to)
        {
            CopyCurveValues(this, to);
        }

        /// <summary>
        /// A null from or to throws NullReferenceException on the first assignment.
        /// </summary>
        public static void CopyCurveValues(CurveValues from, CurveValues to)
        {
            to.XSaturation = from.XSaturation;
            to.YSaturation = from.YSaturation;
            to.Deadband = from.Deadband;
            to.Curvature = from.Curvature;
            to.Curve = from.Curve;
        }

        /// <summary>
        /// Returns true if the passed in CurveValues is equal to this.
        /// </summary>
        public bool EqualTo(CurveValues compareValues)
        {
            // HidId is not compared, so values for different ids count as equal when their
            // settings match. A null argument throws NullReferenceException.
            if (this.XSaturation != compareValues.XSaturation)
                return false;
            if (this.YSaturation != compareValues.YSaturation)
                return false;
            if (this.Deadband != compareValues.Deadband)
                return false;
            if (this.Curvature != compareValues.Curvature)
                return false;
            if (this.Curve != compareValues.Curve)
                return false;

            return true;
        }
    }
}
