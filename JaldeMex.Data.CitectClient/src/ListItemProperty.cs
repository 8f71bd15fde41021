namespace JaldeMex.Data.CitectClient
{
    using System;

    /// <summary>
    /// Defines list item properties for the <see cref="ICitectConnection.ReadListItem(IntPtr, ListItemProperty, PropertyFormatModes, System.Text.StringBuilder)"/> method.
    /// </summary>
    public enum ListItemProperty
    {
        /// <summary>
        /// Read no properties
        /// </summary>
        None = 0,

        /// <summary>
        /// Read Value Returns (1) tag value as formatted text
        /// </summary>
        Value = 1,

        /// <summary>
        /// Read Timestamp	Returns (3, 32768) hours, day/month/year as text.
        /// </summary>
        Timestamp = 2,

        /// <summary>
        /// Read Value+Timestamp
        /// </summary>
        ValueTimestamp = 3,

        /// <summary>
        /// Read Quality Timestamp Returns (3, 512) number.
        /// </summary>
        QualityTimestamp = 4,

        /// <summary>
        /// Read Quality General Returns (3, 512) number.
        /// </summary>
        QualityGeneral = 5,

        /// <summary>
        /// Read Quality Sub Status Returns (3, 512) number.
        /// </summary>
        QualitySubStatus = 6,

        /// <summary>
        /// Read Quality Limit Returns (3, 512) number.
        /// </summary>
        QualityLimit = 7,

        /// <summary>
        /// Read Quality Extended Sub Status Returns (3, 512) number.
        /// </summary>
        QualityExtendedSubStatus = 8,

        /// <summary>
        /// Read Quality Data Source Error Returns (3, 512) number.
        /// </summary>
        QualityDataSourceError = 9,

        /// <summary>
        /// Read Quality Override Returns (3, 512) number.
        /// </summary>
        QualityOverride = 10,

        /// <summary>
        /// Read Quality Control Mode Returns (3, 512) number.
        /// </summary>
        QualityControlMode = 11
    }
}
