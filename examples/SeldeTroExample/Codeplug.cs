/*
 * Builds an in-memory codeplug tree from a comma-separated text file and exposes it to SeldeTro
 * through its interfaces. Load finds or creates the record set, the record and the section named
 * on each line, then appends a field to that section. Each add sets the child's Parent, so any
 * Path is built upward from field to record set, joined with Utility.Delimiter. Search,
 * CheckForDiffs and ClearHasDiffs walk down the same chain. AddToXml writes the tree as nested
 * Recordset, Record and Field elements, and ReadFromXml finds each field again by rebuilding its
 * path from the record, the Section attribute and the Name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using SeldeTro;
using SeldeTro.UndoRedo;

namespace SeldeTroExample
{
    /// <summary>
    /// The caller's side of SeldeTro: a small codeplug of record sets, records, sections and text
    /// fields. Members that SeldeTro never calls throw NotSupportedException.
    /// </summary>
    public abstract class CodeplugObject : IAcpConstraints, IAcpCommon
    {
        public void CalculateValidity() { throw new NotSupportedException(); }
        public void CalculateApplicability() { throw new NotSupportedException(); }
        public void CalculateVisibility() { throw new NotSupportedException(); }
        public void CalculateEditability() { throw new NotSupportedException(); }
        public void CallConstraints() { throw new NotSupportedException(); }
        public void CalculateVisibility(bool allFields) { throw new NotSupportedException(); }
        public void CalculateEditability(bool allFields) { throw new NotSupportedException(); }
        public void ResetToDefault() { throw new NotSupportedException(); }

        /// <summary>
        /// Text fields hold no record references, so there is nothing to repair.
        /// </summary>
        public void RepairRecRefs() { }

        /// <summary>
        /// Read by the parent's CheckForDiffs and set back to false by ClearHasDiffs.
        /// </summary>
        public bool _HasDiffs { get; set; }

        protected static string Join(string path, string name)
        {
            // For example, Join("Zones", "Home") gives "Zones", the delimiter, then "Home";
            // chained joins give a field the path record set, record, section, field.
            return path + Utility.Delimiter + name;
        }
    }

    /// <summary>
    /// A leaf holding one string value. Path and ParentNode follow Parent upward, so the field must
    /// first be added to a section through AddField.
    /// </summary>
    public class CodeplugField : CodeplugObject, IAcpField
    {
        public CodeplugField(string name, string value)
        {
            Name = name;
            Value = value;
            // Starts visible so that the section's HasVisibleObjects counts it; the other flags
            // start false.
            Visible = true;
        }

        public string Value { get; set; }
        public string Name { get; private set; }
        public string UIName { get { return Name; } }
        public IAcpFeatureSection Parent { get; set; }
        /// <summary>
        /// Throws NullReferenceException while Parent is null, that is, before AddField has run.
        /// </summary>
        public string Path { get { return Join(Parent.Path, Name); } }
        public IAcpFeatureNode ParentNode { get { return Parent.Parent; } }
        public bool Visible { get; set; }
        public bool HiddenStatic { get; set; }
        public bool CustomViewVisibility { get; set; }
        public bool Editable { get; set; }
        public bool Valid { get; set; }
        public bool Applicable { get; set; }
        public bool TieredOut { get; set; }
        public bool Protected { get; set; }
        public bool IgnoreOnCompare { get; set; }
        public bool KeyNameField { get; set; }
        public int DataTransferOrder { get; set; }
        public int FieldId { get; set; }
        public DifferentiatedUserViewType DifferentiatedUserView { get; set; }
        public StateConstraint IsApplicable { get; set; }
        public StateConstraint IsValid { get; set; }
        public Type DataType { get { return typeof(string); } }
        public bool BlockDataTransfer { get { return false; } }

        /// <summary>
        /// Stores the text as given; ReadFromXml uses this to set values from an import.
        /// </summary>
        public void ParseValueFrom(string value) { Value = value; }
        public void ParseDefaultValueFrom(string value) { throw new NotSupportedException(); }
        public UndoableTask CopyValueOf(IAcpField source) { throw new NotSupportedException(); }
        public bool AddDependentObject(IAcpField obj) { throw new NotSupportedException(); }
        public void ResetToDefaultWithUndo() { throw new NotSupportedException(); }

        /// <summary>
        /// Fields compare by their value text.
        /// </summary>
        public int CompareTo(object obj)
        {
            // The ordinal comparison is case-sensitive, so "Z" sorts before "a"; any other object
            // type throws InvalidCastException.
            return string.CompareOrdinal(Value, ((CodeplugField)obj).Value);
        }

        public override string ToString()
        {
            // Search and AddToXml both read the value through this.
            return Value;
        }
    }

    public class CodeplugSection : CodeplugObject, IAcpFeatureSection
    {
        /// <summary>
        /// Kept in insertion order; FieldsCollection and FieldsCollectionByOrder return this same
        /// list.
        /// </summary>
        readonly List<IAcpField> fields = new List<IAcpField>();

        public CodeplugSection(int id, string name)
        {
            FeatureSectionId = id;
            FeatureSectionName = name;
        }

        public int FeatureSectionId { get; private set; }
        public string FeatureSectionName { get; set; }
        public string UIName { get { return FeatureSectionName; } set { FeatureSectionName = value; } }
        public IAcpFeatureNode Parent { get; set; }
        public IAcpRecordset ParentRecset { get { return Parent.Parent; } }
        public string Path { get { return Join(Parent.Path, FeatureSectionName); } }
        public int DataTransferOrder { get; set; }
        public IEnumerable<IAcpField> FieldsCollection { get { return fields; } }
        public IEnumerable<IAcpField> FieldsCollectionByOrder { get { return fields; } }
        /// <summary>
        /// Returns the first field with that name, or null. AddField does not check names, so a
        /// later duplicate cannot be reached here.
        /// </summary>
        public IAcpField this[string name] { get { return fields.Find(f => f.UIName == name); } }
        public bool HasEmbeddedRecset { get { return false; } }
        public IAcpRecordset EmbeddedRecset { get { return null; } set { throw new NotSupportedException(); } }
        public IAcpField CurrentField { get { throw new NotSupportedException(); } }
        public bool HasVisibleObjects { get { return fields.Exists(f => f.Visible); } }

        public void AddField(CodeplugField field)
        {
            // Parent is set before the add so that the new field's Path works at once.
            field.Parent = this;
            fields.Add(field);
        }

        /// <summary>
        /// Field names, and values too unless Document.SearchMode is UINamesOnly, containing the
        /// token, ignoring case.
        /// </summary>
        public IEnumerable<IAcpField> Search(string token)
        {
            // Where is deferred, so Document.SearchMode is read when the results are enumerated,
            // not when Search is called. Only UINamesAndUIValues matches values as well; for
            // example, token "home" matches a field named "HomeChannel", or a value "Home 2" in
            // that mode.
            return fields.Where(f => Contains(f.UIName, token) ||
                (Document.SearchMode == SearchMode.UINamesAndUIValues && Contains(f.ToString(), token)));
        }

        static bool Contains(string text, string token)
        {
            // A null text never matches; an empty token matches every non-null text, because
            // IndexOf returns 0 for it.
            return text != null && text.IndexOf(token, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Looks only at the fields' flags, not at the section's own flag.
        /// </summary>
        public bool CheckForDiffs() { return fields.Exists(f => f._HasDiffs); }

        /// <summary>
        /// Clears this section's flag and every field's flag.
        /// </summary>
        public void ClearHasDiffs()
        {
            _HasDiffs = false;
            fields.ForEach(f => f._HasDiffs = false);
        }

        public void Init() { throw new NotSupportedException(); }
        public void PopulateReferences() { throw new NotSupportedException(); }
        public void DropReferences() { throw new NotSupportedException(); }
        public void SetupDependencies() { throw new NotSupportedException(); }
        public void SetConstraints() { throw new NotSupportedException(); }
    }

    /// <summary>
    /// The middle level of the tree: holds sections, is found in its record set by name, and its
    /// Parent is the record set.
    /// </summary>
    public class CodeplugRecord : CodeplugObject, IAcpFeatureNode
    {
        readonly List<IAcpFeatureSection> sections = new List<IAcpFeatureSection>();

        public CodeplugRecord(string name)
        {
            FeatureName = name;
        }

        public IAcpRecordset Parent { get; set; }
        public string FeatureName { get; set; }
        public string UIName { get { return FeatureName; } set { FeatureName = value; } }
        public string ReferenceKey { get { return FeatureName; } }
        public string Path { get { return Join(Parent.Path, FeatureName); } }
        public string TreeNodeLabel { get; set; }
        public bool Deleted { get; set; }
        public IEnumerable<IAcpFeatureSection> FeatureSectionsCollection { get { return sections; } }
        public IEnumerable<IAcpFeatureSection> FeatureSectionsCollectionByOrder { get { return sections; } }
        /// <summary>
        /// Looks up by the id given at creation; returns null when no section has it.
        /// </summary>
        public IAcpFeatureSection this[int id] { get { return sections.Find(s => s.FeatureSectionId == id); } }
        public IEnumerable<IAcpRecordset> EmbeddedRecordsets { get { return Enumerable.Empty<IAcpRecordset>(); } }
        public bool HasVisibleObjects { get { return sections.Exists(s => s.HasVisibleObjects); } }
        public int NodeId { get { throw new NotSupportedException(); } }
        public string UIPagePath { get { throw new NotSupportedException(); } }

        public void AddFeatureSection(IAcpFeatureSection section)
        {
            // Sections added here keep whatever id they already carry; only Section numbers them.
            section.Parent = this;
            sections.Add(section);
        }

        /// <summary>
        /// The section of this name, added with the next id when it is new.
        /// </summary>
        public CodeplugSection Section(string name)
        {
            // For example, if "Audio" is already present as id 1, Section("Display") creates id 2;
            // a second call with "Display" returns the same section.
            IAcpFeatureSection section = sections.Find(s => s.FeatureSectionName == name);
            if (section == null)
                AddFeatureSection(section = new CodeplugSection(sections.Count + 1, name));
            // Throws InvalidCastException if the match is a different IAcpFeatureSection type
            // added through AddFeatureSection.
            return (CodeplugSection)section;
        }

        /// <summary>
        /// Deferred as well: the sections are searched in insertion order when the result is
        /// enumerated.
        /// </summary>
        public IEnumerable<IAcpField> Search(string token) { return sections.SelectMany(s => s.Search(token)); }
        /// <summary>
        /// Unlike the section's version, this reads the sections' own flags, not their fields'
        /// flags.
        /// </summary>
        public bool CheckForDiffs() { return sections.Exists(s => s._HasDiffs); }

        public void ClearHasDiffs()
        {
            _HasDiffs = false;
            sections.ForEach(s => s.ClearHasDiffs());
        }

        public void PopulateReferences() { throw new NotSupportedException(); }
        public void DropReferences() { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Records are keyed by name. The XML form is a Recordset element with the Id and Name
    /// attributes, holding Record elements with Field elements (Name and Section attributes).
    /// </summary>
    public class CodeplugRecordset : CodeplugObject, IAcpRecordset
    {
        /// <summary>
        /// Records in insertion order; ReferenceKey, which is the record name, serves as the key.
        /// </summary>
        readonly List<IAcpFeatureNode> records = new List<IAcpFeatureNode>();

        public CodeplugRecordset(int id, string name)
        {
            RecsetId = id;
            // The data-transfer order starts equal to the id, so Load's record sets transfer in
            // the order they first appear.
            DataTransferOrder = id;
            RecordsetName = name;
        }

        public int RecsetId { get; private set; }
        public string RecordsetName { get; private set; }
        public string UIName { get { return RecordsetName; } set { RecordsetName = value; } }
        /// <summary>
        /// The record set name alone forms the root of every path below it.
        /// </summary>
        public string Path { get { return RecordsetName; } }
        public int DataTransferOrder { get; set; }
        public Document ContainerDoc { get; set; }
        public bool HiddenStatic { get; set; }
        public int Count { get { return records.Count; } }
        /// <summary>
        /// Positional; an index out of range throws ArgumentOutOfRangeException.
        /// </summary>
        public IAcpFeatureNode this[int index] { get { return records[index]; } }
        public bool HasEmbeddedRecset { get { return false; } }
        public bool IsEmbeddedRecset { get { return false; } }
        public IAcpFeatureSection ParentSection { get { return null; } }
        public bool HasKeyField { get { return true; } }
        public bool HasVisibleObjects { get { return records.Exists(r => r.HasVisibleObjects); } }
        public int Min { get; set; }
        public int Max { get; set; }
        public bool HideRecordsFromTree { get; set; }
        public bool PreDataTransferClearRecordset { get; set; }
        public bool _IsEmpty { get; set; }
        public bool CalculateHiddenStatic { get; set; }
        public bool SingleInstance { get { throw new NotSupportedException(); } }
        public string UIPagePath { get { throw new NotSupportedException(); } }
        public int CounterToMax { get { throw new NotSupportedException(); } }
        public int CounterToMin { get { throw new NotSupportedException(); } }
        public bool CanBeEmpty { get { throw new NotSupportedException(); } }
        public bool PositionBased { get { throw new NotSupportedException(); } }

        /// <summary>
        /// The record of this name, added when it is new.
        /// </summary>
        public CodeplugRecord Record(string name)
        {
            // The name is compared exactly and case-sensitively, so "home" and "Home" give two
            // records.
            IAcpFeatureNode record = NodeFromKey(name);
            if (record == null)
            {
                record = new CodeplugRecord(name);
                // Set before the record is stored, so that its Path and its sections' paths
                // resolve.
                record.Parent = this;
                records.Add(record);
            }
            return (CodeplugRecord)record;
        }

        public void Initialize() { }
        public void Clear() { records.Clear(); }
        public int IndexOf(IAcpFeatureNode record) { return records.IndexOf(record); }
        public IAcpFeatureNode NodeFromKey(string key) { return records.Find(r => r.ReferenceKey == key); }
        public IEnumerable<IAcpField> Search(string token) { return records.SelectMany(r => r.Search(token)); }

        public IAcpField FieldFromPath(string path)
        {
            // Scans every field in record, section and field order and builds each path, so the
            // cost grows with the field count; returns the first match or null.
            return AllFields().FirstOrDefault(f => f.Path == path);
        }

        /// <summary>
        /// A favourite path leaves out the record set: record, section, field.
        /// </summary>
        public IAcpField FieldFromFavoritePath(string path)
        {
            // For example, "Home", then "Audio", then "Volume" becomes "Zones", then "Home",
            // "Audio", "Volume" under a record set named "Zones".
            return FieldFromPath(Join(Path, path));
        }

        IEnumerable<IAcpField> AllFields()
        {
            // Flattens records, then sections, then fields in insertion order.
            return records.SelectMany(r => r.FeatureSectionsCollection).SelectMany(s => s.FieldsCollection);
        }

        /// <summary>
        /// Appends one Recordset element under node; fileType does not change the output, and the
        /// result is always true.
        /// </summary>
        public bool AddToXml(XmlNode node, XmlFileType fileType)
        {
            XmlElement recset = Element(node, "Recordset", RecordsetName);
            recset.SetAttribute("Id", RecsetId.ToString());
            foreach (IAcpFeatureNode record in records)
            {
                XmlElement recordElement = Element(recset, "Record", record.FeatureName);
                foreach (IAcpFeatureSection section in record.FeatureSectionsCollection)
                {
                    foreach (IAcpField field in section.FieldsCollection)
                    {
                        XmlElement fieldElement = Element(recordElement, "Field", field.Name);
                        // The section name is written on each field so that ReadFromXml can
                        // rebuild the full path.
                        fieldElement.SetAttribute("Section", section.FeatureSectionName);
                        // Record names and field names go into Name attributes; the value goes in
                        // as element text.
                        fieldElement.InnerText = field.ToString();
                    }
                }
            }
            return true;
        }

        static XmlElement Element(XmlNode parent, string tag, string name)
        {
            // OwnerDocument is null when parent is the XmlDocument itself, so node must be a node
            // inside a document.
            XmlElement element = parent.OwnerDocument.CreateElement(tag);
            element.SetAttribute("Name", name);
            parent.AppendChild(element);
            return element;
        }

        /// <summary>
        /// Sets the values of the fields named in the XML; a field this codeplug lacks is reported
        /// as missing.
        /// </summary>
        public bool ReadFromXml(XmlNode node, ContainerTask task, XmlFileType fileType, bool importCopyOperation,
            Dictionary<IAcpField, string> RecRefsToRepair)
        {
            // node is expected to be the Recordset element. Every child must be an element with a
            // Name attribute, since a missing attribute or a non-element child makes the
            // dereference throw.
            foreach (XmlNode recordNode in node.ChildNodes)
            {
                IAcpFeatureNode record = NodeFromKey(recordNode.Attributes["Name"].Value);
                foreach (XmlNode fieldNode in recordNode.ChildNodes)
                {
                    // When the record is not in this set, each field under it is logged as
                    // missing.
                    IAcpField field = record == null ? null
                        : FieldFromPath(Join(Join(record.Path, fieldNode.Attributes["Section"].Value), fieldNode.Attributes["Name"].Value));
                    if (field == null)
                        Utility.LogMissingXmlNode(fieldNode);
                    else
                    {
                        field.ParseValueFrom(fieldNode.InnerText);
                        // Overwrites any earlier value: true only for a CustomView import, false
                        // for other file types.
                        field.CustomViewVisibility = fileType == XmlFileType.CustomView;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the records' own flags only.
        /// </summary>
        public bool CheckForDiffs() { return records.Exists(r => r._HasDiffs); }

        public void ClearHasDiffs()
        {
            // Clears records, sections and fields, but not the record set's own flag.
            records.ForEach(r => r.ClearHasDiffs());
        }

        public IAcpFeatureNode AddDefaultRecord() { throw new NotSupportedException(); }
        public int AddMultipleDefaultRecords(int count) { throw new NotSupportedException(); }
        public bool AddMultipleCopiesOf(int count, int index) { throw new NotSupportedException(); }
        public void RemoveRecordAt(int index) { throw new NotSupportedException(); }
        public void MoveRecord(int oldIndex, int newIndex) { throw new NotSupportedException(); }
        public IAcpFeatureNode NodeFromId(int nodeId) { throw new NotSupportedException(); }
        public void ClearRecordset(IAcpRecordset recset, ContainerTask task) { throw new NotSupportedException(); }
        public void CopyNodesFrom(IAcpRecordset source) { throw new NotSupportedException(); }
        public int GetCounterToMaxCopiesOf(int index) { throw new NotSupportedException(); }

        /// <summary>
        /// Reads one field a line: record set, record, section, field name, value (the rest of
        /// the line). Blank lines and lines starting with '#' are skipped. Record sets get ids
        /// and data-transfer orders from 1 in the order they first appear.
        /// </summary>
        public static List<CodeplugRecordset> Load(string path)
        {
            // Returns record sets in the order they first appear; an empty file gives an empty
            // list.
            List<CodeplugRecordset> recsets = new List<CodeplugRecordset>();
            foreach (string line in File.ReadAllLines(path))
            {
                // A comment must have '#' as its first character; an indented '#' line is parsed
                // as data.
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                    continue;
                // The split makes at most five parts, so commas stay inside the value. For
                // example, "Zones, Home, Audio, Label, a, b" gives the value "a, b" after
                // trimming.
                string[] parts = line.Split(new[] { ',' }, 5);
                if (parts.Length < 5)
                    throw new FormatException("Expected record set, record, section, field, value: " + line);
                // Names are trimmed before lookup, so spaces after commas do not create new record
                // sets.
                CodeplugRecordset recset = recsets.Find(r => r.RecordsetName == parts[0].Trim());
                if (recset == null)
                    recsets.Add(recset = new CodeplugRecordset(recsets.Count + 1, parts[0].Trim()));
                // A repeated line adds a second field with the same name; FieldFromPath and the
                // section indexer return only the first.
                recset.Record(parts[1].Trim()).Section(parts[2].Trim()).AddField(new CodeplugField(parts[3].Trim(), parts[4].Trim()));
            }
            return recsets;
        }
    }
}
