using SeldeTro.UndoRedo;
using System.Collections.Generic;

namespace SeldeTro
{
    /// <summary>
    /// Defines the contract for a codeplug feature node
    /// </summary>
    public interface IAcpFeatureNode : IAcpConstraints, IAcpCommon
    {
        /// <summary>
        /// Gets or sets the parent recordset of this feature node.
        /// </summary>
        /// <value>The parent.</value>
        IAcpRecordset Parent { get; set; }

        /// <summary>
        /// The feature name of this node.
        /// </summary>
        string FeatureName { get; set; }
       
        /// <summary>
        /// Gets reference key for this log
        /// </summary>
        /// <value>The reference key.</value>
        string ReferenceKey { get; }

        /// <summary>
        /// Gets node id of this log feature node
        /// </summary>
        /// <value>The node id.</value>
        int NodeId { get; }
        string UIPagePath { get; }
        string TreeNodeLabel { get; set; }

        /// <summary>
        /// Builds this node's cross-references; DropReferences undoes them.
        /// </summary>
        void PopulateReferences();

        void DropReferences();

        /// <summary>
        /// Returns the section with the given FeatureSectionId; the comparator relies on ids
        /// matching across documents.
        /// </summary>
        IAcpFeatureSection this[int id] { get; }

        void AddFeatureSection(IAcpFeatureSection section);
        IEnumerable<IAcpFeatureSection> FeatureSectionsCollection { get; }
        IEnumerable<IAcpFeatureSection> FeatureSectionsCollectionByOrder { get; }

        /// <summary>
        /// Returns the fields under this node that match the search token.
        /// </summary>
        IEnumerable<IAcpField> Search(string token);

        string UIName { get; set; }
        string Path { get; }
        IEnumerable<IAcpRecordset> EmbeddedRecordsets { get; }

        bool Deleted { get; }
        /// <summary>
        /// Recomputes whether anything under this node differs from the comparator document;
        /// _HasDiffs caches the result.
        /// </summary>
        bool CheckForDiffs();
        bool _HasDiffs { get; set; }
        void ClearHasDiffs();
        bool HasVisibleObjects { get; }
    }

    /// <summary>
    /// Contract for a node that carries call list and hotlist settings, given as recordset ids,
    /// section ids and alias strings.
    /// </summary>
    public interface IAcpFeatureNodeCallList
    {
        int HotlistParentRecsetId { get; set; }
        int HotlistParentSectionId { get; set; }
        int HotlistRecsetId { get; set; }
        int HotlistSectionId { get; set; }
        int CalllistContactAliasSectionId { get; set; }
        string CalllistContactAlias { get; set; }
        string HotlistContactAlias { get; set; }
        string HotlistContactCallId { get; set; }
    }
}
