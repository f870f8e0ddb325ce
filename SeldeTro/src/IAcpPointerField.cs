namespace SeldeTro
{
    /// <summary>
    /// Defines the contract for a codeplug pointer field
    /// </summary>
    public interface IAcpPointerField
    {
        /// <summary>
        /// Gets or sets the pointed field.
        /// </summary>
        /// <value>The pointed field.</value>
        IAcpField PointedField { get; set; }
        /// <summary>
        /// Hex form of the value, appended to reports only when ShowHexValue is true.
        /// </summary>
        string HexUIValue { get; set; }
        bool ShowHexValue { get; }
    }
}
