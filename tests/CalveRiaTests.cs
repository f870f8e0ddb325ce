/*
 * Exercises CModelTiering, which reads a tiering XML file of models with their features, fields
 * and options and answers queries about field limits, per-record defaults and available options.
 * Files are read encrypted by default, or as plain XML while the static EncryptionEnabled switch
 * is off. LoadPlain turns that switch off only for the constructor and turns it back on in
 * finally, because every later load reads the same switch. LoadPlainText writes smaller cases to
 * unique temporary .xml files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using CalveRia;
using SeldeTro;
using Xunit;

namespace Tests
{
    public class CalveRiaTests
    {
        static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tiering.xml");
        /// <summary>
        /// Each XPath query picks one named field of model M25KRC in the sample file.
        /// </summary>
        const string ZoneCount = "/Models/Model[@name='M25KRC']/Feature/Field[@name='Zone Count']";
        const string ScanMode = "/Models/Model[@name='M25KRC']/Feature/Field[@name='Scan Mode']";

        static CModelTiering LoadPlain(string path)
        {
            CModelTiering.EncryptionEnabled.Enabled = false;
            try
            {
                return new CModelTiering(path);
            }
            finally
            {
                CModelTiering.EncryptionEnabled.Enabled = true;
            }
        }

        static CModelTiering LoadPlainText(string xml)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, xml);
            return LoadPlain(path);
        }

        [Fact]
        public void EncryptedTieringFileLoadsAndGivesFieldLimits()
        {
            XmlDocument plain = new XmlDocument();
            plain.Load(Sample);
            // The temporary name must end in ".xml", because the decryptor returns null for any
            // other path.
            string encrypted = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            new TornevanCryptoLib.TornevanXMLEncryptDecrypt().EncryptXMLDoc(plain, encrypted);

            Assert.True(CModelTiering.EncryptionEnabled.Enabled);
            IAcpModelTiering tiering = new CModelTiering(encrypted);
            Assert.True(tiering.GetFieldFromTieringFile(ZoneCount));
            Assert.Equal("Zone Count", tiering.FieldName);
            Assert.Equal(new[] { "4", "1", "250", "1", "true" }, new[] { tiering.DefaultValue, tiering.MinValue, tiering.MaxValue, tiering.StepSize, tiering.IsVisible });

            // Read as plain XML, the encrypted bytes are not well formed, so the constructor
            // throws.
            Assert.Throws<XmlException>(() => LoadPlain(encrypted));
            Assert.True(LoadPlain(Sample).FindModel("M25KRC"));
        }

        [Fact]
        public void EachQueryResetsValuesAndLastMatchingNodeWins()
        {
            CModelTiering tiering = LoadPlain(Sample);
            tiering.GetFieldFromTieringFile(ZoneCount);
            // MinValue is empty here although the Zone Count query had set it to 1, so every query
            // starts from cleared values.
            Assert.True(tiering.GetFieldFromTieringFile(ScanMode));
            Assert.Equal("", tiering.MinValue);
            Assert.Equal(new[] { "Off", "Priority" }, tiering.ListOfValues);
            Assert.Equal(new[] { "", "GPS" }, tiering.ListOfValuesOptions);

            // This path matches several fields, and the field name comes from the last match.
            Assert.True(tiering.GetFieldFromTieringFile("/Models/Model/Feature/Field"));
            Assert.Equal("Scan Mode", tiering.FieldName);
            Assert.Equal("4", tiering.DefaultValue);

            // With no match the call returns false, and the previous values are cleared rather
            // than kept.
            Assert.False(tiering.GetFieldFromTieringFile("/Models/Model/Feature/Field[@name='None']"));
            Assert.Equal("", tiering.FieldName);
            Assert.Empty(tiering.ListOfValues);
        }

        [Fact]
        public void RecordDefaultsAreKeyedFromZeroAndInitializeIsMapped()
        {
            CModelTiering tiering = LoadPlain(Sample);
            tiering.GetFieldFromTieringFile(ScanMode);
            Assert.Equal("Off", tiering.DefaultValuePerRecord[0]);
            Assert.Equal("Priority", tiering.DefaultValuePerEmbeddedRecord["1_2"]);
            Assert.Equal(CModelTiering.Initialization.OpenOnly, tiering.Initialize);

            tiering.GetFieldFromTieringFile(ZoneCount);
            Assert.Equal(CModelTiering.Initialization.NewOnly, tiering.Initialize);
            Assert.Empty(tiering.DefaultValuePerRecord);

            // Comment nodes sit at the start of each record list and inside a record, so these
            // lookups also check that comments are passed over.
            tiering = LoadPlainText("<Models><Model name='M'><Feature><Field name='F'><DefaultValuePerRecord><!-- first -->" +
                "<Record number='1'>Off</Record><Record number='2'><!-- embedded --><EmbeddedRecord number='1'>On</EmbeddedRecord></Record>" +
                "</DefaultValuePerRecord><Option name='GPS'><DefaultValuePerRecord><!-- option --><Record number='3'>On</Record>" +
                "</DefaultValuePerRecord></Option></Field></Feature></Model></Models>");
            Assert.True(tiering.GetFieldFromTieringFile("//Field[@name='F']"));
            Assert.Equal("Off", tiering.DefaultValuePerRecord[0]);
            // Record number 2 holding EmbeddedRecord number 1 becomes key "1_0": each number minus
            // one, with the record first.
            Assert.Equal("On", tiering.DefaultValuePerEmbeddedRecord["1_0"]);
            // The option's Record number 3 lands at index 2, in a table kept apart from the
            // field's own records.
            Assert.Equal("On", tiering.OptionDefaultValuePerRecord[2]);
        }

        /// <summary>
        /// One model name holds an apostrophe and the other holds both kinds of quote, so a model
        /// lookup has to handle each. A+B, A+B+C and B+D are combined options, while C and Q are
        /// plain ones.
        /// </summary>
        const string Options = "<Models><Model name=\"O'Neil\"><Option name='A+B' type='CombinedOptions'/><Option name='C'/>" +
            "<Option name='A+B+C' type='CombinedOptions'/><Option name='B+D' type='CombinedOptions'/></Model>" +
            "<Model name='Say &quot;Hi&quot; O&apos;Neil'><Option name='Q'/></Model></Models>";

        [Fact]
        public void CombinedOptionsMakeTheirPartsAvailable()
        {
            CModelTiering tiering = LoadPlainText(Options);
            Assert.True(tiering.IsOptionAvailableForModel("O'Neil", "A"));
            // D is found as a part of B+D, and the surrounding spaces are trimmed before matching.
            Assert.True(tiering.IsOptionAvailableForModel("O'Neil", " D "));
            Assert.False(tiering.IsOptionAvailableForModel("O'Neil", "E"));
        }

        [Fact]
        public void ApplicableCombinedOptionsComeLargestFirstWithEveryPartEnabled()
        {
            CModelTiering tiering = LoadPlainText(Options);
            Dictionary<string, bool> enabled = new Dictionary<string, bool> { { "A", true }, { "B", true }, { "C", true }, { "D", false } };
            // With D disabled, B+D is left out. C is not a combined option, so only A+B+C and A+B
            // qualify, with the three-part one first.
            string[] applicable = tiering.GetApplicableCombinedOptions("O'Neil", enabled);
            // The array is sized to MaxNumOfComboOpts, and the unused slots stay null.
            Assert.Equal(CModelTiering.MaxNumOfComboOpts, applicable.Length);
            Assert.Equal(new[] { "A+B+C", "A+B" }, applicable.Where(o => o != null));
        }

        [Fact]
        public void ModelNamesWithQuotesAndUnknownModelsAreLookedUpSafely()
        {
            CModelTiering tiering = LoadPlainText(Options);
            Assert.Equal(new[] { "Q" }, tiering.AllAvailableOptionsForModel("Say \"Hi\" O'Neil"));
            Assert.True(tiering.FindModel("O'Neil"));

            // This name holds quotes and an or-clause, and it must match no model instead of
            // changing what the query selects.
            Assert.Empty(tiering.AllAvailableOptionsForModel("Unknown' or '1'='1"));
            Assert.Empty(tiering.AllErgoFields("Unknown"));
            Assert.False(tiering.FindModel("Unknown"));
        }

        [Fact]
        public void ErgoFieldsAndFactoryCustomisationAreListed()
        {
            CModelTiering tiering = LoadPlain(Sample);
            Assert.Equal(new[] { "Display Brightness", "Volume Knob" }, tiering.AllErgoFields("M25KRC"));
            Assert.Equal(new[] { "Logo" }, tiering.AllFactoryCustomizationOptions("M25KRC"));
        }
    }
}
