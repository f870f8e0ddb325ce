/*
 * Helpers for the fields reports and the comparator. LogMissingXmlNode builds a delimited path
 * from Name attributes and registers an import message. GetCompField finds the comparator
 * document's counterpart of an active-document field: it follows parents up to the recordset,
 * matches records by key or position, then matches section id and field UI name. Compare records
 * the outcome in ComparatorFieldsReport and sets diff flags. CheckForDiffs pushes a cleared flag
 * up through section, node, recordset and any owning section. FormatFieldValue renders the value
 * text shown in the report.
 */
using System;
using System.Windows.Markup;
using System.Xml.XPath;
using System.Xml;

namespace SeldeTro
{
    public static class Utility
    {
        /// <summary>
        /// A single backslash, used to join path segments in LogMissingXmlNode.
        /// </summary>
        public const string Delimiter = "\\";
        #region Fields Report

        public static void LogMissingXmlNode(IXPathNavigable node)
        {
            // The argument must be an XmlNode, and every node visited below Root must have a Name
            // attribute; otherwise the cast or attribute lookup yields null and dereferencing it
            // throws.
            XmlNode builderNode = node as XmlNode;
            string path = "";
            // Prepends each Name while climbing and stops at a null parent or at an element named
            // Root, which is left out. Example: Root, then Zone with Name Z1, then Channel with
            // Name C2, gives Z1\C2\ with a trailing delimiter.
            do
            {
                path = builderNode.Attributes["Name"].Value + Delimiter + path;
                builderNode = builderNode.ParentNode;
            } while (builderNode != null && builderNode.Name != "Root");
            string message = string.Format("Unable to import {0} as it does not exist in the codeplug.", path);
            // No field exists for the missing node, so null is passed as the field.
            AppInfoManager.ImportExportFieldsReport.RegisterFieldInReport(null, message, false);
        }
        #endregion

        #region Comparator methods

        /// <summary>
        /// Returns null when the record has no parent recordset, or when the comparator lacks the
        /// recordset, owning record or embedded recordset. It also returns null when no record,
        /// section or field matches.
        /// </summary>
        public static IAcpField GetCompField(IAcpField activeDocField)
        {
            IAcpField compDocField = null;
            // Get compare doc equivalent of active doc field
            IAcpFeatureSection sectionToCompare = activeDocField.Parent;
            IAcpFeatureNode nodeToCompare = sectionToCompare.Parent;
            IAcpRecordset recsetToCompare = nodeToCompare.Parent;
            if (recsetToCompare == null)
                return null;
            // Position of the record in its active recordset, used only when the recordset has no
            // key field.
            int recordIndex = recsetToCompare.IndexOf(nodeToCompare);
            IAcpFeatureNode compDocNode = null;
            // For an embedded recordset the owning record is found first. Its recordset is fetched
            // from the comparator by RecsetId and the owning record is matched by key or position.
            // The section with the same FeatureSectionId then supplies the comparator's embedded
            // recordset.
            if (recsetToCompare.IsEmbeddedRecset)
            {
                IAcpFeatureSection parentSection = recsetToCompare.ParentSection;
                IAcpFeatureNode parentNode = parentSection.Parent;
                IAcpRecordset parentRecset = parentNode.Parent;
                int parentRecordIndex = parentRecset.IndexOf(parentNode);
                IAcpFeatureNode comparaParentRecord = null;
                IAcpRecordset comparaParentRecset = AppInfoManager.ComparatorDocument.GetFeature(parentRecset.RecsetId);
                IAcpRecordset comparaRecset = null;
                if (comparaParentRecset != null)
                {
                    // Keyed recordsets match on the record's ReferenceKey. Others need a
                    // comparator record at the same index, so index 3 against 3 records (0 to 2)
                    // finds nothing and the method returns null.
                    if (parentRecset.HasKeyField)
                    {
                        if (comparaParentRecset.Count > 0)
                            comparaParentRecord = comparaParentRecset.NodeFromKey(parentNode.ReferenceKey);
                    }
                    else if(comparaParentRecset.Count > 0 && comparaParentRecset.Count > parentRecordIndex)
                        comparaParentRecord = comparaParentRecset[parentRecordIndex];
                }
                else
                    return null;
                // Without the owning record, or when its matching section has no embedded
                // recordset, there is nothing to compare against.
                if (comparaParentRecord != null)
                {
                    IAcpFeatureSection comparaParentSection = comparaParentRecord[parentSection.FeatureSectionId];
                    if (comparaParentSection != null)
                        comparaRecset = comparaParentSection.EmbeddedRecset;
                }
                else
                    return null;
                if (comparaRecset != null)
                {
                    if (recsetToCompare.HasKeyField)
                    {
                        if(comparaRecset.Count > 0)
                            compDocNode = comparaRecset.NodeFromKey(nodeToCompare.ReferenceKey);
                    }
                    else if (comparaRecset.Count > 0 && comparaRecset.Count > recordIndex)
                        compDocNode = comparaRecset[recordIndex];
                }
                else
                    return null;
            }
            else
            {
                // A top-level recordset is looked up directly in the comparator document by
                // RecsetId and its record matched the same way.
                IAcpRecordset recset = AppInfoManager.ComparatorDocument.GetFeature(recsetToCompare.RecsetId);
                if (recset != null)
                {
                    if (recsetToCompare.HasKeyField)
                    {
                        if(recset.Count > 0)
                            compDocNode = recset.NodeFromKey(nodeToCompare.ReferenceKey);
                    }
                    else if (recset.Count > 0 && recset.Count > recordIndex)
                        compDocNode = recset[recordIndex];
                }
                else
                    return null;
            }
                

            // Within the matched record, the section is found by FeatureSectionId and the field by
            // the active field's UIName, not its Name.
            if (compDocNode != null)
            {
                IAcpFeatureSection section = compDocNode[sectionToCompare.FeatureSectionId];
                if (section != null)
                    compDocField = section[activeDocField.UIName];
            }
            return compDocField;
        }

        /// <summary>
        /// Does nothing unless both fields are given, for example when GetCompField found no
        /// counterpart. Equality under CompareTo removes the field from ComparatorFieldsReport,
        /// clears its flag and rechecks its ancestors. A difference registers the field once with
        /// the formatted comparator value and sets its flag. FieldsReportChanged is set in both
        /// cases.
        /// </summary>
        public static void Compare(IAcpField activeDocField, IAcpField compDocField)
        {
            if (activeDocField == null || compDocField == null)
                return;
            IAcpFeatureSection sectionToCompare = activeDocField.Parent;
            if (activeDocField.CompareTo(compDocField) == 0)
            {
                if (AppInfoManager.ComparatorFieldsReport.ContainsField(activeDocField))
                    AppInfoManager.ComparatorFieldsReport.UnregisterFieldInReport(activeDocField);
                activeDocField._HasDiffs = false;
                // Only this path rechecks ancestors, since a parent flag may now turn false;
                // setting a field's flag does not propagate upward here.
                CheckForDiffs(sectionToCompare);
            }
            else
            {
                // The report text holds the comparator's value, not the active one.
                string report = FormatFieldValue(compDocField);

                // The ContainsField check keeps a field registered only once across repeated
                // comparisons.
                if (!AppInfoManager.ComparatorFieldsReport.ContainsField(activeDocField))
                    AppInfoManager.ComparatorFieldsReport.RegisterFieldInReport(activeDocField, report, false);
                if (!activeDocField._HasDiffs)
                    activeDocField._HasDiffs = true;
            }
            AppInfoManager.ComparatorFieldsReport.FieldsReportChanged = true;
        }

        /// <summary>
        /// Recomputes flags bottom-up and stops at the first level that still has diffs. If the
        /// section still differs, node and recordset are left as they are. If section, node and an
        /// embedded recordset are all clean, the recursion continues with the section that owns
        /// that recordset.
        /// </summary>
        public static void CheckForDiffs(IAcpFeatureSection section)
        {
            section._HasDiffs = section.CheckForDiffs();
            if (!section._HasDiffs)
            {
                IAcpFeatureNode node = section.Parent;
                node._HasDiffs = node.CheckForDiffs();
                if (!node._HasDiffs)
                {
                    IAcpRecordset recset = node.Parent;
                    recset._HasDiffs = recset.CheckForDiffs();
                    if (recset.IsEmbeddedRecset)
                    {
                        if (!recset._HasDiffs)
                            CheckForDiffs(recset.ParentSection);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for a null field. Range and pointer fields use ToString and, when
        /// ShowHexValue is set, append " - " and HexUIValue: a ToString of 10 with HexUIValue 0A
        /// gives "10 - 0A".
        /// </summary>
        public static string FormatFieldValue(IAcpField field)
        {
            string returnVal = "";
            string uiHexValue = "";
            bool showValueHex = false;
            if (field == null)
                return null;

            // Checked first, so a list field that also implements the range or pointer interface
            // still reports its item string.
            if (field is IAcpListField && ((IAcpListField)field).SerializeItems)
                return ((IAcpListField)field).BuildReportString();

            // Fields that are neither range nor pointer fields are reported with their plain
            // ToString.
            if (!(field is IAcpRangeField) && !(field is IAcpPointerField))
                return field.ToString();
            
            // A field that implements both the range and pointer interfaces is treated as a range
            // field.
            if (field is IAcpRangeField)
            {
                IAcpRangeField rng = field as IAcpRangeField;
                returnVal = rng.ToString();
                uiHexValue = rng.HexUIValue;
                showValueHex = rng.ShowHexValue;
            }
            else
            {
                IAcpPointerField ptr = field as IAcpPointerField;
                returnVal = ptr.ToString();
                uiHexValue = ptr.HexUIValue;
                showValueHex = ptr.ShowHexValue;
            }

            if (!showValueHex)
                return returnVal;
            
            return returnVal + " - " + uiHexValue;
        }

        #endregion
    }
}
