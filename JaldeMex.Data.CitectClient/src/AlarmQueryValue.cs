namespace JaldeMex.Data.CitectClient
{
    using System;
    using System.Globalization;
    using JaldeMex.Data.Orm;

    /// <summary>
    /// <c>Ci_ALARM_QUERY_MASK</c>
    /// </summary>
    public struct AlarmQueryValue
    {
        public const uint MaskGood = 0x1;
        public const uint MaskDisabled = 0x2;
        public const uint MaskMultiple = 0x4;
        public const uint MaskOn = 0x8;
        public const uint MaskAcknowledged = 0x10;
        /// <summary>
        /// This covers bits 5 to 7 (0xE0). MaskBitOffset must equal the lowest bit of this mask, or
        /// State and the constructor will move the wrong bits.
        /// </summary>
        public const uint MaskState = 0b1110_0000;
        public const int MaskBitOffset = 5;

        private uint rawValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmQueryValue"/> class.
        /// </summary>
        /// <param name="rawValue">The initial value.</param>
        public AlarmQueryValue(uint rawValue)
        {
            // The raw value is not checked. Bits above bit 7 are kept in RawValue, equality, the
            // hash and ToString, but no flag or state property reads them.
            this.rawValue = rawValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmQueryValue"/> class.
        /// </summary>
        public AlarmQueryValue(bool good, bool disabled, bool multiple, bool on, bool acknowledged, AlarmState state)
            : this
            (
                good: good,
                disabled: disabled,
                multiple: multiple,
                on: on,
                acknowledged: acknowledged,
                state: (uint)state
            )
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmQueryValue"/> class.
        /// </summary>
        public AlarmQueryValue(bool good, bool disabled, bool multiple, bool on, bool acknowledged, uint state)
        {
            // Only 0 to 7 fit the three state bits. A larger state is rejected rather than
            // truncated.
            ThrowHelper.ThrowIfArgumentOutOfRange(state > 0b111, nameof(state));

            uint raw = 0;

            if (good)
            {
                raw |= MaskGood;
            }

            if (disabled)
            {
                raw |= MaskDisabled;
            }

            if (multiple)
            {
                raw |= MaskMultiple;
            }

            if (on)
            {
                raw |= MaskOn;
            }

            if (acknowledged)
            {
                raw |= MaskAcknowledged;
            }

            // Shifts the three state bits into bits 5 to 7. For example, state 3 with only good
            // set gives 0x1 | (3 << 5) = 0x61. The mask keeps any bit outside bits 5 to 7 from
            // being set here.
            raw |= (state << MaskBitOffset) & MaskState;

            this.rawValue = raw;
        }

        /// <summary>
        /// Gets a value indicating whether alarm is good.
        /// </summary>
        [Ignore]
        public bool IsGood
        {
            get
            {
                return (this.rawValue & MaskGood) == MaskGood;
            }
        }

        /// <summary>
        /// <c>DISABLED</c> In systems 5.20 SP3 and later. Indicates this alarm has been
        /// disabled (@Gel\Ci_273) (E).
        /// </summary>
        [Ignore]
        public bool IsDisabled
        {
            get
            {
                return (this.rawValue & MaskDisabled) == MaskDisabled;
            }
        }

        /// <summary>
        /// <c>MULTIPLE</c> Indicates this alarm is effected by multiple causes even though it is
        /// only registered once. A Multiple alarm may be acknowledged only once and the
        /// first cause that sets the bit (for example: ON, On the Screen, In this Page,
        /// and so on) is the one that is registered in the Pager.
        /// </summary>
        [Ignore]
        public bool IsMultiple
        {
            get
            {
                return (this.rawValue & MaskMultiple) == MaskMultiple;
            }
        }

        /// <summary>
        /// <c>ON</c> Indicates this alarm is on (set true) in the I/O.
        /// </summary>
        [Ignore]
        public bool IsOn
        {
            get
            {
                return (this.rawValue & MaskOn) == MaskOn;
            }
        }

        /// <summary>
        /// <c>ACKED</c> Indicates this alarm has been acknowledged.
        /// </summary>
        [Ignore]
        public bool IsAcknowledged
        {
            get
            {
                return (this.rawValue & MaskAcknowledged) == MaskAcknowledged;
            }
        }

        /// <summary>
        /// Gets the state of the alarm.
        /// </summary>
        [Ignore]
        public AlarmState State
        {
            get
            {
                // This can produce a value with no named AlarmState member, since all eight
                // three-bit values are reachable from a raw value.
                return (AlarmState)((this.rawValue & MaskState) >> MaskBitOffset);
            }
        }

        /// <summary>
        /// <c>STATE</c> The alarm state. Combination of these three bits defines eight different
        /// alarm states (refer IAlarm2::State in the ActiveX Alarm Controls). They are
        /// ECL, RTN, UNACK, END, UNACK_END, RTN_USER, and Two spares.
        /// </summary>
        [Ignore]
        public byte NumericState
        {
            get
            {
                // This reads the same bits as State, so the result is always in the range 0 to 7.
                return (byte)((this.rawValue & MaskState) >> MaskBitOffset);
            }
        }

        /// <summary>
        /// Gets the state description.
        /// </summary>
        [Ignore]
        public string StateDescription
        {
            get
            {
                // Enum.GetName returns null when State has no named member, so callers may get
                // null here.
                return Enum.GetName(typeof(AlarmState), this.State);
            }
        }

        /// <summary>
        /// Gets the raw value.
        /// </summary>
        [Ignore]
        public uint RawValue
        {
            get
            {
                return this.rawValue;
            }

            // Setting this replaces every flag and the state at once.
            set
            {
                this.rawValue = value;
            }
        }

        /// <summary>
        /// Compares two values for equality.
        /// </summary>
        /// <param name="left">Left.</param>
        /// <param name="right">Right.</param>
        /// <returns>Whether the two values are equal.</returns>
        public static bool operator ==(AlarmQueryValue left, AlarmQueryValue right)
        {
            return left.rawValue == right.rawValue;
        }

        /// <summary>
        /// Compares two values for inequality.
        /// </summary>
        /// <param name="left">Left.</param>
        /// <param name="right">Right.</param>
        /// <returns>Whether the two values aren't equal.</returns>
        public static bool operator !=(AlarmQueryValue left, AlarmQueryValue right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Parse from string.
        /// </summary>
        /// <param name="input">String to parse.</param>
        /// <returns>Parsed result.</returns>
        public static AlarmQueryValue Parse(string input)
        {
            // Throws on null, non-numeric or out-of-range text. Only invariant decimal is
            // accepted, which matches the output of ToString.
            return new AlarmQueryValue(uint.Parse(input, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Attempt to parse from the specified string.
        /// </summary>
        /// <param name="input">String to parse.</param>
        /// <param name="result">Parsed result.</param>
        /// <returns>Whether the parse is successful.</returns>
        public static bool TryParse(string input, out AlarmQueryValue result)
        {
            if (uint.TryParse(input, System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture, out var number))
            {
                result = new AlarmQueryValue(number);
                return true;
            }
            else
            {
                // On failure the result is raw 0, which reads as all flags false and state 0.
                result = default;
                return false;
            }
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        /// <inheritdoc/>
        public bool Equals(AlarmQueryValue other)
        {
            return this.rawValue == other.rawValue;
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Values above int.MaxValue wrap to negative hashes. Equal raw values still give equal
            // hashes.
            return (int)this.rawValue;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            // Parse and TryParse read this decimal text back to the same value.
            return this.rawValue.ToString(CultureInfo.InvariantCulture);
        }
    }
}
