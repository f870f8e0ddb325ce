/*
 * Encrypts a plain tiering XML file into the temp folder, loads the result through CModelTiering
 * and prints what it reports for one model and one field XPath. The same object is used directly
 * for the model queries and through IAcpModelTiering for the field, whose properties are read
 * after GetFieldFromTieringFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using CalveRia;
using SeldeTro;

namespace CalveRiaExample
{
    /// <summary>
    /// Encrypts a plain tiering file as it ships, loads it and prints what it holds for one model
    /// and one field.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: TIERINGFILE.xml MODEL XPATH");
                return 1;
            }
            XmlDocument plain = new XmlDocument();
            // A null resolver keeps Load from fetching external DTDs or entities.
            plain.XmlResolver = null;
            plain.Load(args[0]);
            string encrypted = Path.Combine(Path.GetTempPath(), "CalveRiaExample-tiering.xml");
            // The output path is fixed, so each run overwrites the file from the previous run.
            new TornevanCryptoLib.TornevanXMLEncryptDecrypt().EncryptXMLDoc(plain, encrypted);

            CModelTiering tiering = new CModelTiering(encrypted);
            string model = args[1];
            Console.WriteLine("FindModel({0}): {1}", model, tiering.FindModel(model));

            IAcpModelTiering field = tiering;
            Console.WriteLine("GetFieldFromTieringFile: {0}", field.GetFieldFromTieringFile(args[2]));
            Console.WriteLine("  FieldName: {0}", field.FieldName);
            Console.WriteLine("  IsVisible: {0}", field.IsVisible);
            Console.WriteLine("  DefaultValue: {0}", field.DefaultValue);
            Console.WriteLine("  Min/Max/StepSize: {0}/{1}/{2}", field.MinValue, field.MaxValue, field.StepSize);
            Console.WriteLine("  ListOfValues: {0}", string.Join(", ", field.ListOfValues));

            List<string> options = tiering.AllAvailableOptionsForModel(model);
            Dictionary<string, bool> enabled = new Dictionary<string, bool>();
            // Each option is split at '+' and every part is marked enabled, so "A+B" enables both
            // A and B. As a result, every part of every available option counts as enabled.
            foreach (string option in options)
            {
                foreach (string part in option.Split('+'))
                    enabled[part] = true;
            }
            Console.WriteLine("Available options: {0}", string.Join(", ", options));
            // Array.FindAll drops the null entries of the returned array before they are joined.
            Console.WriteLine("Applicable combined options: {0}", string.Join(", ", Array.FindAll(tiering.GetApplicableCombinedOptions(model, enabled), o => o != null)));
            Console.WriteLine("Ergo fields: {0}", string.Join(", ", tiering.AllErgoFields(model)));
            Console.WriteLine("Factory customisation: {0}", string.Join(", ", tiering.AllFactoryCustomizationOptions(model)));
            return 0;
        }
    }
}
