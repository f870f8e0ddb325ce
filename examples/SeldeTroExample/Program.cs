/*
 * Runs the example from the command line. It loads the codeplug file, builds a Document by adding
 * each record set between FeatureManager's Begin and End calls and then calling Init. It then
 * exports the document to XML twice, prints the search hits and the field found at the given path,
 * and writes a modification log into the output directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SeldeTro;
using SeldeTro.FindResult;

namespace SeldeTroExample
{
    /// <summary>
    /// Plays SeldeTro's caller: builds a background document from a codeplug text file, exports
    /// it, searches it, finds a field by path and writes a modification log.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Builds a background document: the active one needs WPF, which Mono lacks.
        /// </summary>
        public static Document Build(IEnumerable<CodeplugRecordset> recsets)
        {
            Document doc = new Document(true, DocumentType.Comparator);
            FeatureManager.BeginAddFeatures(doc);
            foreach (CodeplugRecordset recset in recsets)
                FeatureManager.AddFeature(doc, recset);
            FeatureManager.EndAddFeatures(doc);
            doc.Init();
            return doc;
        }

        public static int Main(string[] args)
        {
            // With fewer than three arguments it prints usage and exits with code 1.
            if (args.Length < 3)
            {
                Console.WriteLine("usage: DATAFILE SEARCHTOKEN FIELDPATH [OUTPUTDIR]");
                return 1;
            }
            // The output directory defaults to a folder under the system temp path;
            // CreateDirectory raises no error if it already exists.
            string outDir = args.Length > 3 ? args[3] : Path.Combine(Path.GetTempPath(), "SeldeTroExample");
            Directory.CreateDirectory(outDir);
            Document doc = Build(CodeplugRecordset.Load(args[0]));

            string plain = Path.Combine(outDir, "codeplug.xml");
            string custom = Path.Combine(outDir, "customview.xml");
            doc.ExportToXml(plain, XmlFileType.ImpExp);
            doc.ExportToXml(custom, XmlFileType.CustomView);
            Console.WriteLine("Exported: {0}", plain);
            Console.WriteLine("Exported (encrypted custom view): {0}", custom);

            FindResultsManager found = new FindResultsManager();
            // Each field found for the token is registered with the results manager before any
            // result is printed.
            foreach (IAcpField field in doc.Search(args[1]))
                found.RegisterResult(field);
            Console.WriteLine("Search \"{0}\":", args[1]);
            foreach (FindResultInfo result in found.Results)
                Console.WriteLine("  {0}. {1}{2}{3} = {4}", result.Index, result.Path, Utility.Delimiter, result.Name, result.FieldValue);

            IAcpField byPath = doc.FieldFromPath(args[2]);
            // The path must be the full one, record set through field, joined with
            // Utility.Delimiter; "(none)" is printed when nothing matches.
            Console.WriteLine("Field at {0}: {1}", args[2], byPath == null ? "(none)" : Utility.FormatFieldValue(byPath));

            // The directory is passed with a trailing separator.
            doc.SetModificationLogPath(outDir + Path.DirectorySeparatorChar, false);
            doc.ModificationLogEnabled = true;
            doc.AddToModificationLog("Exported " + plain);
            doc.AddToModificationLog("Exported " + custom);
            doc.WriteModificationLog();
            Console.WriteLine("Modification log: {0}", Path.Combine(outDir, "modificationlog.log"));
            return 0;
        }
    }
}
