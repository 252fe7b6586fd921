/*
 * Holds the status of two batteries, built either from a 10-byte packet or from the text ToString
 * produces, and works out the power source from it. ToString and FromString list the six numeric
 * fields in the same order, so those fields survive a trip through text, but the received flag
 * does not. Input of the wrong length, prefix or part count yields the all-zero default.
 */
using System;

namespace UpdateService
{
	public struct T_BATTERIES_STAT
	{
		private const string Prefix = "T_BATTERIES_STAT";

		public byte Batt1ConnStat;
		public byte Batt2ConnStat;

		public ulong Batt1TimeToEmpty;
		public ulong Batt2TimeToEmpty;

		public ulong Batt1RelativeChargeState;
		public ulong Batt2RelativeChargeState;

		private bool hasReceivedBatteryStatus;

		public bool HasReceivedBatteryStatus
		{
			get { return hasReceivedBatteryStatus; }
			set { hasReceivedBatteryStatus = value; }
		}

		public enum ManikinPowerEnum
		{
			Unknown = 0,
			AC = 1,
			Batteries = 2
		}

		public ManikinPowerEnum ManikinPower
		{
			get
			{
				// All six fields zero means no battery data: AC if a packet was received, Unknown
				// if not. Otherwise a time-to-empty of exactly 0xffff on either battery counts as
				// AC, and anything else as Batteries.
				if ((Batt1ConnStat == 0) &&
					(Batt2ConnStat == 0) &&
					(Batt1TimeToEmpty == 0) &&
					(Batt2TimeToEmpty == 0) &&
					(Batt1RelativeChargeState == 0) &&
					(Batt2RelativeChargeState == 0))
				{
					if (hasReceivedBatteryStatus)
					{
						return ManikinPowerEnum.AC;
					}
					else
					{
						return ManikinPowerEnum.Unknown;
					}
				}
				else if ((Batt1TimeToEmpty == 0xffff) || (Batt2TimeToEmpty == 0xffff))
				{
					return ManikinPowerEnum.AC;
				}
				else
				{
					return ManikinPowerEnum.Batteries;
				}
			}
		}

		public override string ToString()
		{
			return string.Format("T_BATTERIES_STAT({0},{1},{2},{3},{4},{5})", Batt1ConnStat, Batt2ConnStat, Batt1TimeToEmpty, Batt2TimeToEmpty, Batt1RelativeChargeState, Batt2RelativeChargeState);
		}

		public static T_BATTERIES_STAT FromData(byte[] data)
		{
			T_BATTERIES_STAT t = new T_BATTERIES_STAT();

			if (data.Length != 10)
			{
				return t;
			}

			// A packet of the right length is a received status, even with every field zero (no batteries).
			t.hasReceivedBatteryStatus = true;
			t.Batt1ConnStat = data[0];
			// Two-byte values are big-endian: bytes 0x01 and 0x2C give 0x012C, which is 300.
			t.Batt1RelativeChargeState = Convert.ToUInt64(data[1] << 8) + data[2];
			t.Batt1TimeToEmpty = Convert.ToUInt64(data[3] << 8) + data[4];

			t.Batt2ConnStat = data[5];
			t.Batt2RelativeChargeState = Convert.ToUInt64(data[6] << 8) + data[7];
			t.Batt2TimeToEmpty = Convert.ToUInt64(data[8] << 8) + data[9];

			return t;
		}
		public static T_BATTERIES_STAT FromString(string data)
		{
			T_BATTERIES_STAT t = new T_BATTERIES_STAT();
			if (string.IsNullOrEmpty(data))
			{
				return t;
			}
			if (!data.StartsWith(Prefix))
			{
				return t;
			}

			// Strips the prefix and the opening and closing brackets:
			// T_BATTERIES_STAT(1,0,300,0,80,0) leaves 1,0,300,0,80,0, which splits into six parts.
			string trim = data.Substring(Prefix.Length + 1, data.Length - Prefix.Length - 2);
			string[] parts = trim.Split(',');

			if (parts.Length != 6)
			{
				return t;
			}

			// A part that is not a valid number throws instead of returning the default.
			t.Batt1ConnStat = byte.Parse(parts[0]);
			t.Batt2ConnStat = byte.Parse(parts[1]);
			t.Batt1TimeToEmpty = ulong.Parse(parts[2]);
			t.Batt2TimeToEmpty = ulong.Parse(parts[3]);
			t.Batt1RelativeChargeState = ulong.Parse(parts[4]);
			t.Batt2RelativeChargeState = ulong.Parse(parts[5]);

			return t;
		}
	}
}
