namespace AcpKeyValidatorLib
{
    /// <summary>
    /// Each check scans the attached ports itself. It returns false rather than throwing when no
    /// matching key validates.
    /// </summary>
    public interface IAcpKeyValidator
    {
        /// <summary>
        /// verify if the software key is a valid depot software key
        /// </summary>
        bool IsDepotKeyAttached();

        /// <summary>
        /// verify if the software key is a valid lab tool software key
        /// </summary>
        /// <param name="bFullAccess">true, if it's a full access key, LimitedAccess labtool key will be false</param>
        bool IsLabtoolKeyAttached(out bool bFullAccess);

        /// <summary>
        /// verify if the attached software key is a valid FTR software key
        /// </summary>
        /// <returns>true, if FTR key is attached</returns>
        bool IsFTRKeyAttached();
    }
}
