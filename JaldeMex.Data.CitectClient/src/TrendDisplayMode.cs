/*
 * Packs a set of trend display options into one 32-bit code and unpacks such a code back into the
 * options. Bit 0 holds the ordering, bits 2–6 the condense method, bits 7–11 the stretch method,
 * bits 12–19 the gap fill, bit 21 the last-valid-value flag and bit 22 the raw-data flag. The
 * public constructors compute the code with DetermineRawValue, while FromUInt32 decodes each field
 * with the Extract helpers and keeps the given code as it is. Equality and hashing compare only
 * that stored code.
 */
using System;
using JaldeMex.Data.CitectClient.Properties;

namespace JaldeMex.Data.CitectClient
{
	public struct TrendDisplayMode : IEquatable<TrendDisplayMode>
	{
		private const uint OrderingMask = 1;
		private const uint CondenseMask = 124;
		private const uint CondenseValueMean = 0;
		private const uint CondenseValueMinimum = 4;
		private const uint CondenseValueMaximum = 8;
		private const uint CondenseValueNewest = 12;
		private const uint StretchMask = 0xF80;
		private const uint StretchValueStep = 0;
		private const uint StretchValueRatio = 0x80;
		private const uint StretchValueRaw = 0x100;
		private const uint GapFillMask = 0xFF000;
		private const uint GapFillMultiplier = 0x1000;
		private const uint GapFillMaximum = 255;
		private const uint LastValidValueMask = 0x200000;
		private const uint RawDataMask = 0x400000;

		private readonly TrendOrderingMethod orderingMethod;
		private readonly TrendCondenseMethod condenseMethod;
		private readonly TrendStretchMethod stretchMethod;
		private readonly uint gapFill;
		private readonly bool lastValidValue;
		private readonly bool rawData;
		/// <summary>
		/// Code returned by ToUInt32; from FromUInt32 it keeps any bits that lie outside every
		/// mask, and those bits still count in equality.
		/// </summary>
		private readonly uint actualValue;

		public TrendDisplayMode(TrendOrderingMethod orderingMethod,
								TrendCondenseMethod condenseMethod,
								TrendStretchMethod stretchMethod,
								uint gapFill,
								bool lastValidValue,
								bool rawData)
			: this(orderingMethod, 
				   condenseMethod, 
				   stretchMethod,
				   gapFill,
				   lastValidValue,
				   rawData,
				   DetermineRawValue(orderingMethod, condenseMethod, stretchMethod, gapFill, lastValidValue, rawData))
		{ }

		/// <summary>
		/// Always sets the ordering to OldestToNewest and turns the raw-data flag on.
		/// </summary>
		public TrendDisplayMode(TrendCondenseMethod condenseMethod,
								TrendStretchMethod stretchMethod,
								uint gapFill,
								bool lastValidValue)
			: this(TrendOrderingMethod.OldestToNewest,
				   condenseMethod,
				   stretchMethod,
				   gapFill,
				   lastValidValue,
				   true)
		{ }

		/// <summary>
		/// Every constructor ends up here; the gap-fill check guards against values that would
		/// spill past the 8-bit field into the flag bits.
		/// </summary>
		private TrendDisplayMode(TrendOrderingMethod orderingMethod,
								 TrendCondenseMethod condenseMethod,
								 TrendStretchMethod stretchMethod,
								 uint gapFill,
								 bool lastValidValue,
								 bool rawData,
								 uint convertedValue)
		{
			// Accepts 0 through 255; for example, 256 throws, because 256 * 0x1000 = 0x100000 lies
			// outside GapFillMask.
			ThrowHelper.ThrowIfArgumentOutOfRange(gapFill > GapFillMaximum, nameof(gapFill));

			this.orderingMethod = orderingMethod;
			this.condenseMethod = condenseMethod;
			this.stretchMethod = stretchMethod;
			this.gapFill = gapFill;
			this.lastValidValue = lastValidValue;
			this.rawData = rawData;
			actualValue = convertedValue;
		}

		/// <summary>
		/// Decodes as OldestToNewest, Mean, Step, gap fill 0, last valid value off and raw data on.
		/// </summary>
		public static TrendDisplayMode RawDataOnly => FromUInt32(RawDataMask);

		public TrendOrderingMethod OrderingMethod => orderingMethod;

		public TrendCondenseMethod CondenseMethod => condenseMethod;

		public TrendStretchMethod StretchMethod => stretchMethod;

		public uint GapFill => gapFill;

		public bool LastValidValue => lastValidValue;

		public bool RawData => rawData;

		public static TrendDisplayMode FromUInt32(uint value)
		{
			var ordering = ExtractOrderingMethod(value);
			var condense = ExtractCondenseMethod(value);
			var stretch = ExtractStretchMethod(value);
			var gapFill = ExtractGapFill(value);
			var last = ExtractLastValidValueOption(value);
			var raw = ExtractRawDataOption(value);
			// Passes the original value rather than re-encoding it, so ToUInt32 returns exactly
			// what was given.
			return new TrendDisplayMode(ordering, condense, stretch, gapFill, last, raw, value);
		}

		/// <summary>
		/// Compares stored codes, so two modes whose decoded fields match but whose unused bits
		/// differ are not equal.
		/// </summary>
		public static bool operator ==(TrendDisplayMode left, TrendDisplayMode right)
		{
			return left.ToUInt32() == right.ToUInt32();
		}

		public static bool operator !=(TrendDisplayMode left, TrendDisplayMode right)
		{
			return !(left == right);
		}

		public uint ToUInt32()
		{
			return actualValue;
		}

		public bool Equals(TrendDisplayMode other)
		{
			return ToUInt32() == other.ToUInt32();
		}

		public override bool Equals(object obj)
		{
			return obj is TrendDisplayMode mode && this == mode;
		}

		public override int GetHashCode()
		{
			// Hashes the same code that equality compares, so equal modes get equal hashes.
			return ToUInt32().GetHashCode();
		}

		/// <summary>
		/// Explicit interface member that forwards to the public Equals.
		/// </summary>
		bool IEquatable<TrendDisplayMode>.Equals(TrendDisplayMode other)
		{
			return Equals(other);
		}

		/// <summary>
		/// Each option lands in its own bit range, so adding the values gives the same result as
		/// OR-ing them. For example, NewestToOldest, Maximum, Ratio, gap fill 2 and last valid
		/// value with no raw data give 1 + 8 + 0x80 + 0x2000 + 0x200000 = 0x202089.
		/// </summary>
		private static uint DetermineRawValue(TrendOrderingMethod orderingMethod,
											  TrendCondenseMethod condenseMethod,
											  TrendStretchMethod stretchMethod,
											  uint gapFill,
											  bool lastValidValue,
											  bool rawData)
		{
			uint rawValue = 0;

			if (orderingMethod == TrendOrderingMethod.NewestToOldest)
			{
				rawValue |= OrderingMask;
			}
			else
			{
				// rawValue is still 0 here, so bit 0 stays clear for OldestToNewest.
				rawValue &= ~OrderingMask;
			}

			// An enum value with no case here adds nothing, which encodes it the same as Mean.
			switch (condenseMethod)
			{
				case (TrendCondenseMethod.Mean):
					rawValue += CondenseValueMean;
					break;
				case (TrendCondenseMethod.Minimum):
					rawValue += CondenseValueMinimum;
					break;
				case (TrendCondenseMethod.Maximum):
					rawValue += CondenseValueMaximum;
					break;
				case (TrendCondenseMethod.Newest):
					rawValue += CondenseValueNewest;
					break;
			}

			// An enum value with no case here encodes the same as Step.
			switch (stretchMethod)
			{
				case (TrendStretchMethod.Step):
					rawValue += StretchValueStep;
					break;
				case (TrendStretchMethod.Ratio):
					rawValue += StretchValueRatio;
					break;
				case (TrendStretchMethod.Raw):
					rawValue += StretchValueRaw;
					break;
			}

			// gapFill has already been range-checked by the constructor, so this shift into bits
			// 12–19 cannot overflow.
			rawValue += (gapFill * GapFillMultiplier);

			if (lastValidValue)
			{
				rawValue += LastValidValueMask;
			}
			if (rawData)
			{
				rawValue += RawDataMask;
			}

			return rawValue;
		}

		private static TrendOrderingMethod ExtractOrderingMethod(uint rawValue)
		{
			return ((rawValue & OrderingMask) != OrderingMask) ? TrendOrderingMethod.OldestToNewest : TrendOrderingMethod.NewestToOldest;
		}

		private static TrendCondenseMethod ExtractCondenseMethod(uint rawValue)
		{
			// Only 0, 4, 8 and 12 are valid within the mask; any other bit in 2–6, for example 16,
			// throws.
			var condenseRawValue = (rawValue & CondenseMask);

			switch (condenseRawValue)
			{
				case (CondenseValueMean):
					return TrendCondenseMethod.Mean;
				case (CondenseValueMaximum):
					return TrendCondenseMethod.Maximum;
				case (CondenseValueMinimum):
					return TrendCondenseMethod.Minimum;
				case (CondenseValueNewest):
					return TrendCondenseMethod.Newest;
				default:
					throw new ArgumentException(Resource.Exception_TrendCondenseModeIsInvalid, nameof(rawValue));
			}
		}

		private static TrendStretchMethod ExtractStretchMethod(uint rawValue)
		{
			// Only 0, 0x80 and 0x100 are valid; any other combination of bits 7–11 throws.
			var stretchRawValue = (rawValue & StretchMask);

			switch (stretchRawValue)
			{
				case (StretchValueStep):
					return TrendStretchMethod.Step;
				case (StretchValueRatio):
					return TrendStretchMethod.Ratio;
				case (StretchValueRaw):
					return TrendStretchMethod.Raw;
				default:
					throw new ArgumentException(Resource.Exception_TrendStretchModeIsInvalid, nameof(rawValue));
			}
		}

		private static uint ExtractGapFill(uint rawValue)
		{
			// Dividing by 0x1000 shifts the field down by 12 bits, so 0x5000 yields 5; the result
			// is at most 255.
			return (rawValue & GapFillMask) / GapFillMultiplier;
		}

		private static bool ExtractLastValidValueOption(uint rawValue)
		{
			return (rawValue & LastValidValueMask) == LastValidValueMask;
		}

		private static bool ExtractRawDataOption(uint rawValue)
		{
			return (rawValue & RawDataMask) == RawDataMask;
		}
	}
}
