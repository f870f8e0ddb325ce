namespace SeldeTro
{
    /// <summary>
    /// Defines the contract for a codeplug range field
    /// </summary>
    public interface IAcpRangeField
    {
        /// <summary>
        /// Hex form of the value, appended to reports only when ShowHexValue is true.
        /// </summary>
        string HexUIValue { get; set; }
        bool ShowHexValue { get; }
        bool ShowLeadingZeros { get; }
        /// <summary>
        /// Gets or sets the min.
        /// </summary>
        /// <value>The min.</value>
        int Min { get; set; }

        /// <summary>
        /// Gets or sets the max.
        /// </summary>
        /// <value>The max.</value>
        int Max { get; set; }

        /// <summary>
        /// Increment used by StepUp and StepDown between Min and Max.
        /// </summary>
        int StepSize { get; set; }

        void StepUp();
        void StepDown();
    }
}
