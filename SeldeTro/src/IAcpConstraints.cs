namespace SeldeTro
{
    /// <summary>
    /// Defines the contract for Constraint classes that provide calculation methods for enforcing the constraints
    /// of the tool for a given codeplug object.
    /// </summary>
    public interface IAcpConstraints
    {
        /// <summary>
        /// Recalculation entry points for the constraint rules of a codeplug object.
        /// </summary>
        void CalculateValidity();
        void CalculateApplicability();
        void CalculateVisibility();
        void CalculateEditability();
        void CallConstraints();
        void RepairRecRefs();
        /// <summary>
        /// When allFields is true, the recalculation covers every field, not only the changed ones.
        /// </summary>
        void CalculateVisibility(bool allFields);
        void CalculateEditability(bool allFields);
    }
}
