/*
 * Keeps a document's recordsets in two maps and exports or imports them as a custom_view_doc XML
 * tree. One map holds every added recordset by RecsetId; the other is sorted by DataTransferOrder
 * and holds only recordsets whose order is above zero. Export, Init, path lookup, ClearHasDiffs
 * and Features walk only the sorted map, while GetFeature, Search and Clear use the id map.
 * Recordsets are registered through AddFeature before Init, which initializes all of them before
 * any repairs its references. Custom View files pass through TornevanCryptoLib encryption, and
 * modification log lines are buffered until WriteModificationLog.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Diagnostics;
using System.Windows.Threading;
using System.Windows.Controls;
using SeldeTro.FieldsReport;
using System.Collections;
using SeldeTro.UndoRedo;


namespace SeldeTro
{
  public class Document
  {
    /// <summary>
    /// Every recordset added through AddFeature, keyed by RecsetId; a later recordset with the same
    /// id replaces the earlier entry here.
    /// </summary>
    Dictionary<int, IAcpRecordset>  recsetFeatures;
    // Ordered recsets
    SortedDictionary<int, IAcpRecordset> orderedRecsetList;

    /// <summary>
    /// Directory prefix for the log file; WriteModificationLog appends the file name straight onto
    /// it, so it must carry its own trailing separator.
    /// </summary>
    string modificationLogPath;
    bool appendModificationLog;
    /// <summary>
    /// Lines gathered by AddToModificationLog until WriteModificationLog writes or discards them.
    /// </summary>
    List<string> modificationLog = new List<string>();

    public string docFileName;
    public string docFilePath;

    bool modificationLogEnabled;

    /// <summary>
    /// Builds the main document: it becomes FeatureManager.ActiveDocument and gets a fresh
    /// invalid-fields report. Background stays false, so IsMainDocument is true.
    /// </summary>
    public  Document()
    {
      recsetFeatures = new Dictionary<int, IAcpRecordset>();
      orderedRecsetList = new SortedDictionary<int, IAcpRecordset>();
      FeatureManager.ActiveDocument = this;
      AppInfoManager.InvalidFieldsReport = new FieldsReportManager();
    }

    /// <summary>
    /// Unlike the parameterless constructor, this leaves FeatureManager.ActiveDocument and the
    /// fields report untouched; passing true makes IsMainDocument false, so Clear skips undo,
    /// constraint and log handling.
    /// </summary>
    public  Document(Boolean background, DocumentType type)
    {
      recsetFeatures = new Dictionary<int, IAcpRecordset>();
      orderedRecsetList = new SortedDictionary<int, IAcpRecordset>();
      Background = background;
      DocType = type;
    }
    public static SearchMode SearchMode = SearchMode.UINamesAndUIValues;

    /// <summary>
    /// Suppresses crash, used primarily for testing
    /// </summary>
    public static BooleanSwitch SuppressExceptions = new BooleanSwitch("SuppressConstraintErrors", "Suppresses crashes caused by constraints");

    #region features (persistent info)

    /// <summary>
    /// Returns false without writing when the path does not end in ".xml"; the check is ordinal and
    /// case-sensitive, so "view.XML" is rejected. For Custom View the encryption library writes the
    /// file itself.
    /// </summary>
    public   bool ExportToXml(string path, XmlFileType fileType)
    {
      if (!path.EndsWith(".xml", StringComparison.Ordinal))
        return false;
      
      XmlDocument document = ExportToXmlDoc(fileType);

      if (fileType == XmlFileType.CustomView)
      {
        TornevanCryptoLib.TornevanXMLEncryptDecrypt encDec = new TornevanCryptoLib.TornevanXMLEncryptDecrypt();
        encDec.EncryptXMLDoc(document, path);
      }
      else
      {
        // The finally block closes the writer even when writing throws, releasing the file; the
        // exception still propagates.
        XmlTextWriter writer = new XmlTextWriter(path, null);
        try
        {
          writer.Formatting = Formatting.Indented;
          document.WriteContentTo(writer);
          writer.Flush();
        }
        finally
        {
          writer.Close();
        }
      }
      return true;
    }

    /// <summary>
    /// Returns false when no document was loaded, for example a non-.xml path for a plain type,
    /// where GetXmlDocument returns null; otherwise it returns ImportFromXmlDoc's result with
    /// importCopyOper false.
    /// </summary>
    public   bool ImportFromXml(string path, XmlFileType fileType)
    {
      XmlDocument document= null;

      if (fileType == XmlFileType.CustomView)
      {
        TornevanCryptoLib.TornevanXMLEncryptDecrypt encDec = new TornevanCryptoLib.TornevanXMLEncryptDecrypt();
        document = encDec.DecryptXMLFile(path);
      }
      else
      {
        document = GetXmlDocument(path);
      }

      if (document == null)
        return false;
      return ImportFromXmlDoc(document, fileType, false);
    }

    /// <summary>
    /// Null resolvers on both reader and document keep external DTDs and entities from being
    /// fetched during Load. Malformed XML makes Load throw, and the reader is still closed.
    /// </summary>
    public XmlDocument GetXmlDocument(string path)
    {
      if (!path.EndsWith(".xml", StringComparison.Ordinal))
        return null;

      XmlTextReader reader = new XmlTextReader(path);
      reader.XmlResolver = null;
      XmlDocument document = new XmlDocument();
      document.XmlResolver = null;
      try
      {
        document.Load(reader);
      }
      finally
      {
        reader.Close();
      }
      return document;
    }

    // Returns XmlDocument to be exported.
    private XmlDocument ExportToXmlDoc(XmlFileType fileType)
    {
      // Produces the declaration, then custom_view_doc holding a Version element with "1" followed
      // by Root; ImportFromXmlDoc relies on Root being the last child.
      XmlDocument doc = new XmlDocument();

      XmlNode version = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
      doc.AppendChild(version);

      XmlElement outerRoot = doc.CreateElement("custom_view_doc");
      doc.AppendChild(outerRoot);

      XmlElement version_attr = doc.CreateElement("Version");
      version_attr.InnerText = "1";
      outerRoot.AppendChild(version_attr);

      XmlElement root  = doc.CreateElement("Root");
      outerRoot.AppendChild(root);

      CreateXml(root, fileType);
      return doc;
    }

    /// <summary>
    /// This function is used to reset ViewColumnVisibility before importing Custom View xml file.
    /// This will make sure that checkbox in the column header will appear unchecked if the xml 
    /// doesnt has reference to that column.
    /// </summary>
    /// <param name="recset"></param>
    private void ResetCustomViewVisibility(IAcpRecordset recset)
    {
      // Only the first record's sections are walked; each embedded recordset is reset recursively
      // before that section's own fields. An empty recordset has nothing to reset.
      if (recset.Count == 0)
        return;
      IAcpFeatureNode node = recset[0];
      // fieldsSections
      foreach (IAcpFeatureSection section in node.FeatureSectionsCollection)
      {
        if (section.HasEmbeddedRecset)
        {
          ResetCustomViewVisibility(section.EmbeddedRecset);
        }
        foreach (IAcpField field in section.FieldsCollection)
        {
          field.CustomViewVisibility = false;
        }
      }
    }
    /// <summary>
    /// Returns false when the root element is not custom_view_doc or an Id attribute does not parse
    /// as an invariant-culture int.
    /// </summary>
    private bool ImportFromXmlDoc(XmlDocument document, XmlFileType fileType, bool importCopyOper)
    {
      bool retVal = true;
      // The root element, whether or not an XML declaration comes before it.
      XmlNode first = document.DocumentElement;
      if (first.Name.Equals("custom_view_doc"))
      {
        // Root is taken as the last child, matching the layout ExportToXmlDoc writes.
        XmlNode root = first.LastChild;
        // Reset Custom View visibility before import
        foreach (IAcpRecordset recset in FeatureManager.Features)
          ResetCustomViewVisibility(recset);
        
      // Children without an Id attribute are skipped, and ids with no registered recordset are
      // ignored without failing the import.
      foreach (XmlNode node in root.ChildNodes)
      {
        int id = 0;
        XmlAttribute attr = node.Attributes["Id"];
        if (attr != null)
        {
          try
          {
            // A bad Id stops the loop at that node and makes the result false, but recordsets read
            // before it keep their imported values.
            id = Int32.Parse(attr.Value, System.Globalization.CultureInfo.InvariantCulture);
          }
          catch (ArgumentNullException)
          {
            retVal = false;
            break;
          }
          catch (FormatException)
          {
            retVal = false;
            break;
          }
          catch (OverflowException)
          {
            retVal = false;
            break;
          }
          
          IAcpRecordset recset = GetFeature(id);
          if (recset != null)
          {
            recset.ReadFromXml(node, null/*previous recpnt*/, fileType, importCopyOper, null /*editstatus*/);
          }
        }
      }
      }
      else
        retVal = false;
      return retVal;
    }

    // Add each section to its parent recpnt's tail (First-To-Leftmost).
    private void CreateXml(XmlElement root, XmlFileType fileType)
    {
      // Ordered by DTO
      foreach (IAcpRecordset recset in orderedRecsetList.Values)
      {
        // HiddenStatic recordsets and those with no visible objects are left out; the rest are
        // written in ascending DataTransferOrder.
        if (!recset.HiddenStatic && recset.HasVisibleObjects)
          recset.AddToXml(root, fileType);
      }
    }

    #endregion // features (persistent info)

    /// <summary>
    /// For the main document, undo recording is switched off, both undo stacks emptied and
    /// constraints suspended; StopUndoRedo's result is discarded, so recording stays off until
    /// something turns it back on. Each recordset is then cleared and detached, and both maps are
    /// emptied.
    /// </summary>
    public     void          Clear()
    {
      if (IsMainDocument)
      {
        UndoManager.StopUndoRedo();
        UndoManager.Reset();

        ConstraintManager.Suspend();        
        modificationLog.Clear();
      }

      foreach (IAcpRecordset recset in recsetFeatures.Values)
      {
        if (recset != null)
        {
          recset.Clear();
          recset.ContainerDoc = null;
        }
      }

      recsetFeatures.Clear();
      orderedRecsetList.Clear();
    }

    public 
      void ClearHasDiffs()
    {
      // Reaches only recordsets with a positive DataTransferOrder, since Features walks the sorted
      // map; both the recordset's own flag and its nested diffs are cleared.
      foreach (IAcpRecordset recset in Features)
      {
        recset._HasDiffs = false;
        recset.ClearHasDiffs();
      }
    }

    public     IAcpRecordset      GetFeature(Int32 id)
    {
      // An unknown id gives null rather than an exception.
      if (recsetFeatures.ContainsKey(id))
        return recsetFeatures[id];
      return null;
    }

    /// <summary>
    /// Lazy: a recordset is searched only as the caller enumerates, and every registered recordset
    /// is covered, including those outside the sorted map, in the id map's enumeration order.
    /// </summary>
    public     IEnumerable<IAcpField>     Search(String token)
    {
      foreach (IAcpRecordset recset in recsetFeatures.Values)
      {
        foreach (IAcpField field in recset.Search(token))
          yield return field;
      }
    }

    public     IAcpField       FieldFromPath(String path)
    { return FieldFromPathHelper(path, true); }

    public     IAcpField       FieldFromFavoritePath(String path)
    { return FieldFromPathHelper(path, false); }

    /// <summary>
    /// Tries each ordered recordset in ascending DataTransferOrder and returns the first non-null
    /// match, so when two recordsets resolve the same path the lower order wins; null when none
    /// does.
    /// </summary>
    IAcpField       FieldFromPathHelper(String path, bool absolute)
    {
      IAcpField field = null;
      foreach (IAcpRecordset recset in orderedRecsetList.Values)
      {
        if (absolute)
          field = recset.FieldFromPath(path);
        else
          field = recset.FieldFromFavoritePath(path);

        if (field != null)
          break;
      }
      return field;
    }

    // Used for assigning a modification log
    public void SetModificationLogPath(string path, bool append)
    {
      System.IO.Path.GetDirectoryName(path);
      modificationLogPath   = path;
      appendModificationLog = append;
    }

    /// <summary>
    /// The file is modificationLogPath + name + ".log", with "modificationlog" when docFileName is
    /// null or empty; prefix "logs\" and name "plan" give "logs\plan.log". Lines are UTF-16
    /// (Encoding.Unicode), appended or overwritten per SetModificationLogPath. Any exception while
    /// writing is swallowed, and the buffer is cleared whether or not the write succeeded; with
    /// logging disabled it is simply discarded.
    /// </summary>
    public void WriteModificationLog()
    {
      string filename;
      System.IO.StreamWriter sw = null;
      if (ModificationLogEnabled)
      {
        if (modificationLog.Count > 0)
        {
          try
          {
            filename = string.IsNullOrEmpty(docFileName) ? "modificationlog" : docFileName;
            sw = new System.IO.StreamWriter(modificationLogPath + filename + ".log", appendModificationLog, Encoding.Unicode);
            sw.AutoFlush = true;

            foreach (string line in modificationLog)
              sw.WriteLine(line);
          }
          catch (IOException)
          {
            // Not worth crashing the app
          }
          catch (Exception)
          { }
          finally
          {
            if (sw != null)
              sw.Close();

            modificationLog.Clear();
          }
        }
      }
      else
        modificationLog.Clear();
    }

    /// <summary>
    /// Null or empty lines are dropped.
    /// </summary>
    public void AddToModificationLog(string line)
    {
      if (string.IsNullOrEmpty(line))
        return;

      modificationLog.Add(line);
    }

    /// <summary>
    /// Attaches the recordset, and the embedded recordset of every section in each of its records,
    /// to this document, one level deep. SortedDictionary.Add throws ArgumentException when another
    /// recordset already holds the same positive DataTransferOrder, after the id map has been
    /// updated; zero or negative orders stay out of the sorted map.
    /// </summary>
    protected internal void AddFeature(IAcpRecordset recset)
    {
      recset.ContainerDoc = this;

      if (recset.HasEmbeddedRecset)
      {
        for (int i = 0; i < recset.Count; i++)
        {
          IAcpFeatureNode recpnt = recset[i];
          foreach (IAcpFeatureSection section in recpnt.FeatureSectionsCollection)
          {
            if (section.HasEmbeddedRecset)
            {
              section.EmbeddedRecset.ContainerDoc = this;
            }
          }
        }
      }

      recsetFeatures[recset.RecsetId] = recset;
      if (recset.DataTransferOrder > 0)
        orderedRecsetList.Add(recset.DataTransferOrder, recset);
    }

    /// <summary>
    /// Yields in ascending DataTransferOrder and leaves out recordsets whose order is zero or
    /// below.
    /// </summary>
    public      IEnumerable<IAcpRecordset>      Features
    {
      get 
      {
        // Ordered by DTO
        foreach (IAcpRecordset recset in orderedRecsetList.Values)
        {
          yield return recset;
        }
      }
    }

    public     Boolean       ModificationLogEnabled
    {
      get { return modificationLogEnabled; }
      set { modificationLogEnabled = value; }
    }

    #region helpers

    /// <summary>
    /// True for the parameterless constructor, and for the other one when background is false.
    /// </summary>
    public  bool    IsMainDocument
    { get { return !Background; } }

    public    bool      IsDirty     { get; protected internal set; }
    public    bool      IsOpen      { get; protected internal set; }

    protected bool        Background      { get; private set; }
    public    DocumentType    DocType         { get; private set; }

    #endregion helpers

    //*******************************************
    #region Initialization
    //*******************************************

    public    void  Init()
    { 
      // initialize all recsets and their derived relationships; all initializations
      // performed by the recset might have side effects and, therefore, need all
      // recsets for all document features to be loaded

      foreach (IAcpRecordset recset in orderedRecsetList.Values)
      {
        recset.Initialize();
      }

      foreach (IAcpRecordset recset in orderedRecsetList.Values)
      {
        // Reference repair runs in a second pass so that every recordset has finished Initialize
        // before any of them repairs; ContainerDoc is set again for each.
        recset.RepairRecRefs();
        recset.ContainerDoc = this;
      }
    }

    #endregion
  }
}
