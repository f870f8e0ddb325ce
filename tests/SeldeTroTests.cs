/*
 * Exercises the SeldeTro document model through the example Program.Build, which turns
 * CodeplugRecordset lists loaded from sample.txt into a Document holding Zones and Contacts.
 * Alongside export, import, lookup and logging, the tests drive several static managers: undo,
 * constraints, fields report, find results and status messages. Tests therefore reset them
 * (UndoManager.Reset, ConstraintManager.Resume) or set FeatureManager.ActiveDocument before use.
 * Deferred notices are observed by pumping the WPF dispatcher with RunDispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using System.Xml;
using AcpUtility;
using SeldeTro;
using SeldeTro.Exceptions;
using SeldeTro.FieldsReport;
using SeldeTro.FindResult;
using SeldeTro.StatusMessage;
using SeldeTro.UndoRedo;
using SeldeTroExample;
using Xunit;

namespace Tests
{
    public class SeldeTroTests
    {
        static List<CodeplugRecordset> Sample()
        {
            return CodeplugRecordset.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.txt"));
        }

        static string TempDir()
        {
            // Creates a new directory under the temp path for each call. The name ends in a
            // separator so that file names can be appended directly.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            return dir;
        }

        static CodeplugField Field(Document doc, string path)
        {
            // Paths are backslash-separated as recordset, record, section and field.
            return (CodeplugField)doc.FieldFromPath(path);
        }

        [Fact]
        public void AssemblyValidatorRefusesCallerWithAnotherKey()
        {
            // Lazy (mscorlib, signed with the framework's key) calls the validator through a
            // delegate, so the asking assembly and its caller (this one, unsigned) differ in key.
            Lazy<bool> check = new Lazy<bool>(AssemblyValidator.IsCallerAuthorized);
            Assert.Throws<TornevanSecurityException>(() => check.Value);
        }

        [Fact]
        public void DocumentIsBuiltFromCallersRecordsets()
        {
            Document doc = Program.Build(Sample());
            Assert.Equal(new[] { "Zones", "Contacts" }, doc.Features.Select(r => r.RecordsetName));
            // GetFeature takes a recordset Id, here 2 for Contacts, and the recordset points back
            // to the document that holds it.
            Assert.Same(doc, doc.GetFeature(2).ContainerDoc);
            // Only the main document resumes constraint evaluation when it is built.
            Assert.True(ConstraintManager.Suspended);
        }

        [Fact]
        public void RecordsetsAreOrderedByTransferOrderSkippingZeroAndRefusingRepeats()
        {
            List<CodeplugRecordset> recsets = Sample();
            // Order 5 moves Zones after Contacts. A recordset with order 0 is kept out of Features
            // but can still be fetched by its Id.
            recsets[0].DataTransferOrder = 5;
            recsets.Add(new CodeplugRecordset(3, "Unordered") { DataTransferOrder = 0 });
            Document doc = Program.Build(recsets);
            Assert.Equal(new[] { "Contacts", "Zones" }, doc.Features.Select(r => r.RecordsetName));
            Assert.NotNull(doc.GetFeature(3));

            recsets = Sample();
            // Two recordsets with the same transfer order are refused with ArgumentException.
            recsets[1].DataTransferOrder = recsets[0].DataTransferOrder;
            Assert.Throws<ArgumentException>(() => Program.Build(recsets));
        }

        [Fact]
        public void ExportWritesPlainXmlWithRecordsetIds()
        {
            string path = TempDir() + "codeplug.xml";
            Assert.True(Program.Build(Sample()).ExportToXml(path, XmlFileType.ImpExp));
            XmlDocument xml = new XmlDocument();
            xml.Load(path);
            // The Recordset elements carry the Ids 1 and 2 in Features order.
            Assert.Equal(new[] { "1", "2" }, xml.SelectNodes("/custom_view_doc/Root/Recordset/@Id").Cast<XmlNode>().Select(n => n.Value));
            Assert.Equal("Harbor", xml.SelectSingleNode("//Record[@Name='Zone 2']/Field[@Name='Zone Name']").InnerText);

            // An upper-case .XML extension is refused and the export returns false.
            Assert.False(Program.Build(Sample()).ExportToXml(TempDir() + "codeplug.XML", XmlFileType.ImpExp));
        }

        [Fact]
        public void ExportLeavesOutHiddenStaticAndInvisibleRecordsets()
        {
            List<CodeplugRecordset> recsets = Sample();
            // Zones is left out because it is HiddenStatic, and Contacts is left out because every
            // field in both of its records is invisible.
            recsets[0].HiddenStatic = true;
            foreach (IAcpField field in recsets[1][0].FeatureSectionsCollection.Concat(recsets[1][1].FeatureSectionsCollection).SelectMany(s => s.FieldsCollection))
                field.Visible = false;
            string path = TempDir() + "codeplug.xml";
            Program.Build(recsets).ExportToXml(path, XmlFileType.ImpExp);
            XmlDocument xml = new XmlDocument();
            xml.Load(path);
            Assert.Empty(xml.SelectNodes("//Recordset"));
        }

        [Fact]
        public void CustomViewExportIsEncryptedAndDecryptsToTheSameDocument()
        {
            string dir = TempDir();
            Document doc = Program.Build(Sample());
            doc.ExportToXml(dir + "plain.xml", XmlFileType.ImpExp);
            doc.ExportToXml(dir + "custom.xml", XmlFileType.CustomView);

            // The custom view file is not plain XML, so loading it directly throws.
            Assert.Throws<XmlException>(() => new XmlDocument().Load(dir + "custom.xml"));
            XmlDocument decrypted = new TornevanCryptoLib.TornevanXMLEncryptDecrypt().DecryptXMLFile(dir + "custom.xml");
            // GetXmlDocument reads the plain export, and the decrypted custom view must match it
            // element for element.
            Assert.Equal(doc.GetXmlDocument(dir + "plain.xml").DocumentElement.OuterXml, decrypted.DocumentElement.OuterXml);
        }

        [Fact]
        public void ImportReadsXmlWithoutDeclarationIntoActiveDocument()
        {
            Document doc = Program.Build(Sample());
            // The import targets the active document, so this document is made active first.
            FeatureManager.ActiveDocument = doc;
            string path = TempDir() + "import.xml";
            // The file has no XML declaration and locates the field by recordset, record and
            // section.
            File.WriteAllText(path, "<custom_view_doc><Version>1</Version><Root><Recordset Name='Zones' Id='1'><Record Name='Zone 1'>" +
                "<Field Name='Zone Name' Section='General'>Uptown</Field></Record></Recordset></Root></custom_view_doc>");

            Assert.True(doc.ImportFromXml(path, XmlFileType.ImpExp));
            Assert.Equal("Uptown", doc.FieldFromPath(@"Zones\Zone 1\General\Zone Name").ToString());
        }

        [Fact]
        public void SearchAndPathLookupFindFields()
        {
            Document doc = Program.Build(Sample());
            // A lower-case term finds the field whose value is Harbor.
            Assert.Equal(new[] { "Zone Name" }, doc.Search("harbor").Select(f => f.Name));
            Assert.Equal("Downtown", doc.FieldFromPath(@"Zones\Zone 1\General\Zone Name").ToString());
            // Favorite paths start from a record's name, here the contact Harbor Patrol, instead
            // of from a recordset.
            Assert.Equal("1002", doc.FieldFromFavoritePath(@"Harbor Patrol\General\Call ID").ToString());
            // A record that does not exist gives null rather than an exception.
            Assert.Null(doc.FieldFromPath(@"Zones\Zone 9\General\Zone Name"));
        }

        [Fact]
        public void ModificationLogIsWrittenWhenEnabled()
        {
            string dir = TempDir();
            Document doc = new Document(true, DocumentType.Comparator);
            // With no document file name set, the log is written as modificationlog.log in the
            // given directory.
            doc.SetModificationLogPath(dir, false);
            doc.ModificationLogEnabled = true;
            doc.AddToModificationLog("Zone 1 changed");
            doc.WriteModificationLog();

            Assert.Equal(new[] { "Zone 1 changed" }, File.ReadAllLines(dir + "modificationlog.log"));
        }

        [Fact]
        public void ModificationLogTakesDocumentFileNameAndAppendFlag()
        {
            string dir = TempDir();
            Document doc = new Document(true, DocumentType.Comparator);
            doc.docFileName = "radio";
            doc.ModificationLogEnabled = true;
            // The log file takes its name from docFileName, and true makes each write append.
            doc.SetModificationLogPath(dir, true);
            doc.AddToModificationLog("first");
            doc.WriteModificationLog();
            doc.AddToModificationLog("second");
            doc.WriteModificationLog();
            Assert.Equal(new[] { "first", "second" }, File.ReadAllLines(dir + "radio.log"));

            // False makes the next write replace the file.
            doc.SetModificationLogPath(dir, false);
            doc.AddToModificationLog("third");
            doc.WriteModificationLog();
            Assert.Equal(new[] { "third" }, File.ReadAllLines(dir + "radio.log"));

            // Messages added while logging is off are dropped, so the later write adds nothing.
            doc.ModificationLogEnabled = false;
            doc.AddToModificationLog("dropped");
            doc.WriteModificationLog();
            doc.ModificationLogEnabled = true;
            doc.WriteModificationLog();
            Assert.Equal(new[] { "third" }, File.ReadAllLines(dir + "radio.log"));
        }

        [Fact]
        public void ClearEmptiesDocumentAndClearHasDiffsResetsFlags()
        {
            List<CodeplugRecordset> recsets = Sample();
            Document doc = Program.Build(recsets);
            CodeplugField field = Field(doc, @"Zones\Zone 1\General\Zone Name");
            // Flags are set on the field, its section and its recordset, and ClearHasDiffs must
            // reset all three levels.
            field._HasDiffs = field.Parent._HasDiffs = recsets[0]._HasDiffs = true;
            doc.ClearHasDiffs();
            Assert.False(field._HasDiffs || field.Parent._HasDiffs || recsets[0]._HasDiffs);

            doc.Clear();
            Assert.Empty(doc.Features);
            Assert.Null(doc.GetFeature(1));
            // Clear also empties each recordset and detaches it from the document.
            Assert.Equal(0, recsets[0].Count);
            Assert.Null(recsets[0].ContainerDoc);
        }

        class StepTask : UndoableTask
        {
            readonly List<string> log;
            readonly string name;

            public StepTask(List<string> log, string name)
            {
                this.log = log;
                this.name = name;
            }

            /// <summary>
            /// Each step logs before calling the base, so the log shows the order in which the
            /// container runs them.
            /// </summary>
            public override void Do() { log.Add("do " + name); base.Do(); }
            public override void Undo() { log.Add("undo " + name); base.Undo(); }
        }

        [Fact]
        public void ContainerTaskAppliesChildrenOnceAndUndoesInReverse()
        {
            List<string> log = new List<string>();
            ContainerTask group = new ContainerTask("Rename zones");
            Assert.False(UndoManager.MarkForUndo);
            group.AddTask(new StepTask(log, "a"));
            // A null task is ignored, so only a and b appear in the log.
            group.AddTask(null);
            group.AddTask(new StepTask(log, "b"));
            group.Do();
            group.Undo();
            group.Do();

            // Undo runs the children in reverse order, and a second Do runs each of them once
            // again.
            Assert.Equal(new[] { "do a", "do b", "undo b", "undo a", "do a", "do b" }, log);
            Assert.Equal("Rename zones", group.ToString());
        }

        /// <summary>
        /// An edit whose undo and redo go through the queued path, as a field edit does.
        /// </summary>
        class QueuedEditTask : UndoableTask
        {
            public int Launched;

            /// <summary>
            /// Adds a new task only while MarkForUndo is set, so a Do or Undo run outside the undo
            /// manager records nothing.
            /// </summary>
            static void Queue()
            {
                if (UndoManager.MarkForUndo)
                    UndoManager.AddTask(new QueuedEditTask());
            }

            public override void Do() { Queue(); base.Do(); }
            public override void Undo() { Queue(); base.Undo(); }
            /// <summary>
            /// Counts how often the manager shows this task after an undo or a redo.
            /// </summary>
            public override void LaunchUI() { Launched++; }
        }

        [Fact]
        public void UndoAndRedoMoveTheTaskBetweenStacksAndShowItOnce()
        {
            FeatureManager.ActiveDocument = Program.Build(Sample());
            // The undo manager is static, so its stacks are emptied before the test.
            UndoManager.Reset();
            QueuedEditTask task = new QueuedEditTask();
            UndoManager.AddTask(task);
            // Adding a task marks the active document dirty.
            Assert.True(FeatureManager.ActiveDocument.IsDirty);

            UndoManager.Undo();
            Assert.False(UndoManager.CanUndo);
            Assert.True(UndoManager.CanRedo);
            // Each undo or redo shows the task once, so the count rises by one each time.
            Assert.Equal(1, task.Launched);
            UndoManager.Redo();
            Assert.True(UndoManager.CanUndo);
            Assert.False(UndoManager.CanRedo);
            Assert.Equal(2, task.Launched);
        }

        [Fact]
        public void UndoMultipleAndRedoMultipleKeepHistoryAndTellHelper()
        {
            FeatureManager.ActiveDocument = Program.Build(Sample());
            UndoManager.Reset();
            QueuedEditTask first = new QueuedEditTask();
            QueuedEditTask second = new QueuedEditTask();
            UndoManager.AddTask(first);
            UndoManager.AddTask(second);
            AcpUndoHelper helper = new AcpUndoHelper();
            List<string> changed = new List<string>();
            helper.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            Assert.True(UndoManager.UndoMultiple(2));
            Assert.Equal(2, UndoManager.RedoDescriptions.Count());
            Assert.False(UndoManager.CanUndo);
            // Undoing two steps shows only the task undone last, which is first, not every step.
            Assert.Equal(new[] { 1, 0 }, new[] { first.Launched, second.Launched });
            // The helper hears CanUndo and CanRedo once each for the whole two-step undo.
            Assert.Equal(new[] { "CanUndo", "CanRedo" }, changed);

            changed.Clear();
            Assert.True(UndoManager.RedoMultiple(2));
            Assert.Equal(2, UndoManager.UndoDescriptions.Count());
            Assert.False(UndoManager.CanRedo);
            Assert.Equal(new[] { "CanUndo", "CanRedo" }, changed);
        }

        [Fact]
        public void UndoHelperIsToldOfResetState()
        {
            AcpUndoHelper helper = new AcpUndoHelper();
            List<string> changed = new List<string>();
            helper.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            // Reset alone raises both property changes on the helper.
            UndoManager.Reset();

            Assert.Equal(new[] { "CanUndo", "CanRedo" }, changed);
            Assert.False(helper.CanUndo || helper.CanRedo);
            Assert.Empty(helper.UndoDescriptions);
        }

        [Fact]
        public void ConstraintManagerSuspendReportsWhetherItBeganTheSuspension()
        {
            // Builds in other tests leave constraints suspended, so this test starts by resuming
            // them.
            ConstraintManager.Resume();
            Assert.True(ConstraintManager.Suspend());
            // A second Suspend returns false because a suspension is already in force, and a
            // single Resume then ends it.
            Assert.False(ConstraintManager.Suspend());
            ConstraintManager.Resume();
            Assert.False(ConstraintManager.Suspended);
        }

        static void RunDispatcher(int milliseconds)
        {
            // Pushes a nested dispatcher frame that runs queued work on this thread until the
            // timer clears Continue, so deferred notices get their chance to fire.
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherTimer stop = new DispatcherTimer(TimeSpan.FromMilliseconds(milliseconds), DispatcherPriority.Normal,
                (s, e) => frame.Continue = false, Dispatcher.CurrentDispatcher);
            stop.Start();
            Dispatcher.PushFrame(frame);
            stop.Stop();
        }

        [Fact]
        public void FieldsReportLeavesHiddenStaticFieldsOutOfUiList()
        {
            Document doc = Program.Build(Sample());
            CodeplugField shown = Field(doc, @"Zones\Zone 1\General\Zone Name");
            CodeplugField hidden = Field(doc, @"Zones\Zone 2\General\Zone Name");
            hidden.HiddenStatic = true;
            FieldsReportManager report = new FieldsReportManager();
            report.RegisterFieldInReport(shown, "invalid", true);
            report.RegisterFieldInReport(hidden, "invalid", true);

            // Both fields count in the report, but only the field that is not HiddenStatic counts
            // for the UI.
            Assert.Equal(2, report.Count);
            Assert.Equal(1, report.UiCount);
            Assert.True(report.ContainsField(hidden) && !report.ContainsUIField(hidden));
            // ContainsPath matches part of a field's path, here the record name of the hidden
            // field.
            Assert.True(report.ContainsPath(@"Zone 2"));
            report.UnregisterFieldInReport(shown);
            // Only the hidden field remains, so the UI list is now empty.
            Assert.False(report.UiHasFields);
        }

        [Fact]
        public void FieldsReportNoticeIsRaisedOnceForABurst()
        {
            FieldsReportManager report = new FieldsReportManager();
            int notices = 0;
            report.NotifyFieldsReportChangedEvent += (s, e) => notices++;
            report.PostFieldsReport();
            report.PostFieldsReport();
            report.PostFieldsReport();
            // Posting only queues the notice, so nothing is raised before the dispatcher runs.
            Assert.Equal(0, notices);
            RunDispatcher(400);
            // The three posts collapse into a single notice.
            Assert.Equal(1, notices);
        }

        [Fact]
        public void FindResultsAreNumberedInListOrder()
        {
            Document doc = Program.Build(Sample());
            FindResultsManager results = new FindResultsManager();
            foreach (IAcpField field in doc.Search("call"))
                results.RegisterResult(field);
            // After the removal the results are numbered from 1 again, in list order.
            results.UnregisterResult("Call ID");

            Assert.Equal(new[] { 1, 2, 3 }, results.Results.Select(r => r.Index));
            Assert.Equal(new[] { "Group Call", "1002", "Private Call" }, results.Results.Select(r => r.FieldValue));
            // A result's Path names the recordset, the record and the section, but not the field.
            Assert.Equal(@"Contacts\Dispatch\General", results.Results.First().Path);
        }

        [Fact]
        public void StatusMessagesComeNewestFirstWithDeferredNotice()
        {
            StatusMessagesManager messages = new StatusMessagesManager();
            int notices = 0;
            NotifyMsgListChangedEventHandler count = (s, e) => notices++;
            // The event is static, so the handler is removed in finally to keep it from firing in
            // other tests.
            StatusMessagesManager.NotifyMsgListChangedEvent += count;
            try
            {
                messages.PostMessage(StatusMsgType.Info, "Read started");
                messages.PostMessage(StatusMsgType.Error, "Read failed");
                Assert.Equal(0, notices);
                RunDispatcher(400);
                Assert.Equal(1, notices);
            }
            finally
            {
                StatusMessagesManager.NotifyMsgListChangedEvent -= count;
            }
            // The message posted last comes first, and its icon link follows from its Error type.
            Assert.Equal(new[] { "Read failed", "Read started" }, messages.Messages.Select(m => m.Message));
            Assert.Equal("../../icons/error.ico", messages.Messages.First().ImageLink);
        }

        [Fact]
        public void CheckForDiffsClearsParentFlagsOnlyWhileNothingDiffers()
        {
            List<CodeplugRecordset> recsets = Sample();
            Document doc = Program.Build(recsets);
            CodeplugField zone1 = Field(doc, @"Zones\Zone 1\General\Zone Name");
            CodeplugField zone2 = Field(doc, @"Zones\Zone 2\General\Zone Name");
            foreach (CodeplugField field in new[] { zone1, zone2 })
                field._HasDiffs = field.Parent._HasDiffs = field.ParentNode._HasDiffs = true;
            recsets[0]._HasDiffs = true;

            zone1._HasDiffs = false;
            // Run on zone1's section, this clears the section's flag and its parent node's flag,
            // because no field in that section still differs.
            Utility.CheckForDiffs(zone1.Parent);
            Assert.False(zone1.Parent._HasDiffs || zone1.ParentNode._HasDiffs);
            // The recordset keeps its flag while zone2 still differs.
            Assert.True(recsets[0]._HasDiffs);

            zone2._HasDiffs = false;
            Utility.CheckForDiffs(zone2.Parent);
            // With no field left differing, the recordset flag is cleared too.
            Assert.False(recsets[0]._HasDiffs);
        }

        class ListField : CodeplugField, IAcpListField
        {
            public ListField(bool serialize) : base("Scan List", "Zone 1") { SerializeItems = serialize; }
            public bool SerializeItems { get; private set; }
            public string BuildReportString() { return "Zone 1, Zone 2"; }
        }

        class RangeField : CodeplugField, IAcpRangeField
        {
            public RangeField(bool hex) : base("Channel", "10") { ShowHexValue = hex; HexUIValue = "0A"; }
            public string HexUIValue { get; set; }
            public bool ShowHexValue { get; private set; }
            public bool ShowLeadingZeros { get { return false; } }
            public int Min { get; set; }
            public int Max { get; set; }
            public int StepSize { get; set; }
            public void StepUp() { throw new NotSupportedException(); }
            public void StepDown() { throw new NotSupportedException(); }
        }

        class PointerField : CodeplugField, IAcpPointerField
        {
            public PointerField() : base("Contact", "Dispatch") { ShowHexValue = true; HexUIValue = "01"; }
            public IAcpField PointedField { get; set; }
            public string HexUIValue { get; set; }
            public bool ShowHexValue { get; private set; }
        }

        [Fact]
        public void FormatFieldValueReportsEachKindOfField()
        {
            // A list field reports its item string only when SerializeItems is set, and otherwise
            // it reports its plain value.
            Assert.Equal("Zone 1, Zone 2", Utility.FormatFieldValue(new ListField(true)));
            Assert.Equal("Zone 1", Utility.FormatFieldValue(new ListField(false)));
            // Range and pointer fields shown in hex give the value, a dash and the hex text.
            Assert.Equal("10 - 0A", Utility.FormatFieldValue(new RangeField(true)));
            Assert.Equal("10", Utility.FormatFieldValue(new RangeField(false)));
            Assert.Equal("Dispatch - 01", Utility.FormatFieldValue(new PointerField()));
            Assert.Equal("Downtown", Utility.FormatFieldValue(new CodeplugField("Zone Name", "Downtown")));
            // Null gives null instead of throwing.
            Assert.Null(Utility.FormatFieldValue(null));
        }
    }
}
