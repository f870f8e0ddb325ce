/*
 * Contract for a recordset, an indexed list of feature-node records held in a Document or embedded
 * in a parent section. It covers record creation, copying, removal and moves, and lookup by index,
 * node id, key or path. It also covers XML import and export, Min/Max count limits and diff flags.
 * Utility.GetCompField relies on IndexOf, HasKeyField, NodeFromKey, the indexer, IsEmbeddedRecset
 * and ParentSection to find the matching record in the comparator document.
 */
using SeldeTro.UndoRedo;
using System.Collections.Generic;
using System.Xml;

namespace SeldeTro
{
    /// <summary>
    /// Defines the contract for a codeplug recordset
    /// </summary>
    public interface IAcpRecordset : IAcpConstraints, IAcpCommon
    {
        void Initialize();
        void Clear();

        int RecsetId { get; }
        string RecordsetName { get; }
        bool SingleInstance { get; }
        string UIPagePath { get; }
        int Count { get; }
        IAcpFeatureNode AddDefaultRecord();
        int AddMultipleDefaultRecords(int count);
        bool AddMultipleCopiesOf(int count, int index);

        void RemoveRecordAt(int index);
        void MoveRecord(int oldIndex, int newIndex);

        IAcpFeatureNode this[int index] { get; }

        int IndexOf(IAcpFeatureNode record);

        IAcpFeatureNode NodeFromId(int nodeId);
        IAcpFeatureNode NodeFromKey(string key);

        bool HasEmbeddedRecset { get; }
        /// <summary>
        /// When this is true, Utility reads ParentSection and that section's Parent node to locate
        /// the owning record before matching.
        /// </summary>
        bool IsEmbeddedRecset { get; }
        /// <summary>
        /// With a key field, Utility matches records across documents by ReferenceKey through
        /// NodeFromKey; without one it matches by position through IndexOf and the indexer.
        /// </summary>
        bool HasKeyField { get; }
        IAcpFeatureSection ParentSection { get; }
        IEnumerable<IAcpField> Search(string token);
        bool AddToXml(XmlNode node, XmlFileType fileType);
        bool ReadFromXml(XmlNode node, ContainerTask task, XmlFileType fileType, bool importCopyOperation,
            Dictionary<IAcpField, string> RecRefsToRepair);
        void ClearRecordset(IAcpRecordset recset, ContainerTask task);
        string UIName { get; set; }
        IAcpField FieldFromPath(string path);
        IAcpField FieldFromFavoritePath(string path);
        void CopyNodesFrom(IAcpRecordset source);
        int DataTransferOrder { get; set; }
        Document ContainerDoc { get; set; }
        int Min { get; set; }
        int Max { get; set; }
        int CounterToMax { get; }
        int GetCounterToMaxCopiesOf(int index);
        int CounterToMin { get; }
        bool CanBeEmpty { get; }
        bool PositionBased { get; }
        string Path { get; }
        bool HideRecordsFromTree { get; set; }
        bool HiddenStatic { get; set; }
        bool PreDataTransferClearRecordset { get; set; }
        bool CheckForDiffs();
        bool _HasDiffs { get; set; }
        void ClearHasDiffs();
        bool HasVisibleObjects { get; }
        bool _IsEmpty { get; set; }
        bool CalculateHiddenStatic { get; set; }
    }
}
