/*
 * Contract for a feature section, the level between a feature node (Parent) and its fields. A
 * section is indexed by field name, lists its fields in plain and ordered form, and may own one
 * embedded recordset. Utility walks Parent links from a field up through section, node and
 * recordset, then back down by FeatureSectionId and field name, when it matches comparator fields
 * and refreshes diff flags.
 */
using System.Collections.Generic;

namespace SeldeTro
{
    /// <summary>
    /// Defines the contract for a feature section
    /// </summary>
    public interface IAcpFeatureSection : IAcpConstraints, IAcpCommon
    {
        /// <summary>
        /// Gets the feature section id.
        /// </summary>
        /// <value>The feature section id.</value>
        int FeatureSectionId { get; }
        string FeatureSectionName { get; set; }
        IAcpFeatureNode Parent { get; set; }
        IAcpRecordset ParentRecset { get; }
        void Init();
        void PopulateReferences();
        void DropReferences();

        void SetupDependencies();
        void SetConstraints();

        IAcpField this[string name] { get; }
        IEnumerable<IAcpField> FieldsCollection { get; }
        IEnumerable<IAcpField> FieldsCollectionByOrder { get; }
        bool HasEmbeddedRecset { get; }

        IAcpRecordset EmbeddedRecset { get; set; }
        IEnumerable<IAcpField> Search(string token);
        string UIName { get; set; }
        string Path { get; }
        IAcpField CurrentField { get; }
        bool CheckForDiffs();
        bool _HasDiffs { get; set; }
        void ClearHasDiffs();
        bool HasVisibleObjects { get; }
        int DataTransferOrder { get; set; }
    }
}
