/*
 * Loads one XML tiering document when the object is built, either through the TornevanCryptoLib
 * decryptor or by a plain load, and answers questions about models, their options and their fields
 * with XPath queries. Model-level queries such as option lists, combined options, Ergo fields and
 * factory customization build and return fresh lists on each call. GetFieldFromTieringFile runs a
 * caller-supplied XPath, resets all per-field state and refills the strings, value lists and
 * per-record dictionaries that the read-only properties expose. Callers must therefore run a
 * lookup, directly or through FindModel, before reading those properties, and each lookup replaces
 * the previous one's results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using SeldeTro;

namespace CalveRia
{
    /// <summary>
    /// One instance owns one loaded document plus the results of the last field lookup, so property
    /// values are only valid until the next GetFieldFromTieringFile call on the same instance.
    /// </summary>
    public class CModelTiering : IAcpModelTiering
    {

        //member variables
        private string m_strFilename;
        /// <summary>
        /// Holds the XPath most recently passed to GetFieldFromTieringFile.
        /// </summary>
        private string m_strFieldToRetrieve;
        private XmlDocument m_ModelTieringFile;
        private XmlNodeList m_field_node_list;
        /// <summary>
        /// These node fields only hold the last element found during a lookup and are set back to
        /// null at the start of every lookup.
        /// </summary>
        private XmlNode m_FieldName_node;
        private XmlNode m_IsVisible_node;
        private XmlNode m_DefaultValue_node;
        private XmlNode m_MaxValue_node;
        private XmlNode m_MinValue_node;
        private XmlNode m_StepSize_node;
        private XmlNode m_MaxNumOfRecords_node;
        private XmlNode m_MaxpoolNumOfRecords_node;
        private XmlNode m_MinNumOfRecords_node;
        private XmlNode m_LOV_node;
        private XmlNode m_DefaultNumOfRecords_node;
        private XmlNode m_DefaultValuePerRecord_node;
        private XmlNode m_Initialize_node;

        private XmlNode m_Option_node;
        private XmlNode m_OptionDefaultValue_node;
        private XmlNode m_OptionDefaultValuePerRecord_node;

        /// <summary>
        /// Text of the matching child elements from the last lookup; an empty string means the
        /// element was absent or no lookup has set it.
        /// </summary>
        private string strFieldName;
        private string strIsVisible;
        private string strIsVisible_OptExpr;
        private string strDefaultValue;
        private string strMaxValue;
        private string strMinValue;
        private string strStepSize;
        private string strMaxNumOfRecords;
        private string strMaxpoolNumOfRecords;
        private string strMinNumOfRecords;
        private string strDefaultNumOfRecords;
        private string strInitialize;

        private string strOptionNode_NameAttr;
        private string strOptionDefaultValue;

        /// <summary>
        /// LOV and LOV_OptExpr are parallel: entry i of LOV_OptExpr is the option attribute of
        /// value i, or "" when that Value element has no attributes.
        /// </summary>
        private List<string> LOV;
        private List<string> LOV_OptExpr;
        
        /// <summary>
        /// Fixed length of both arrays used in GetApplicableCombinedOptions, so its result always
        /// has this many slots.
        /// </summary>
        private const int MAX_NUM_OF_COMBO_OPTS = 150;
        /// <summary>
        /// Keys are record numbers shifted to count from zero; embedded keys are "record_embedded",
        /// both zero-based, so record 2 embedded 3 becomes "1_2".
        /// </summary>
        private Dictionary<int, string> dictDefaultValuePerRecord;
        private Dictionary<string, string> dictDefaultValuePerEmbeddedRecord;

        /// <summary>
        /// Same key scheme as the two dictionaries above, but filled from the DefaultValuePerRecord
        /// element inside the field's Option child.
        /// </summary>
        private Dictionary<string, string> dictOptionDefaultValuePerEmbeddedRecord;
        private Dictionary<int, string> dictOptionDefaultValuePerRecord;

        /// <summary>
        /// Standard .NET BooleanSwitch with default "true"; its value can be changed through the
        /// diagnostics switch named EncryptionEnabled in configuration, and the constructor reads
        /// it to pick decryption or a plain load.
        /// </summary>
        public static BooleanSwitch EncryptionEnabled = new BooleanSwitch("EncryptionEnabled", "Indicates whether or not ASK security is enabled", "true");

        /// <summary>
        /// Runs once, before the first instance is created or any static member is used.
        /// </summary>
        static CModelTiering()
        {
            // The return value of this call is not used here.
            AcpUtility.AssemblyValidator.IsCallerAuthorized();
        }
        
        /// <summary>
        /// Reads the file immediately, so a missing file or a load or decryption error surfaces as
        /// an exception from the constructor. strDefaultNumOfRecords and strOptionNode_NameAttr are
        /// not set here, so DefaultNumOfRecords and FieldOptionName return null until the first
        /// lookup.
        /// </summary>
        public CModelTiering(String strModelTieringFilename)
        {
            m_strFilename = strModelTieringFilename;
            m_strFieldToRetrieve = "";
            m_ModelTieringFile = new XmlDocument();
            m_field_node_list = null;

            strFieldName = "";
            strIsVisible = "";
            strIsVisible_OptExpr = "";
            strDefaultValue = "";
            strMaxValue = "";
            strMinValue = "";
            strStepSize = "";
            strMaxNumOfRecords = "";
            strMaxpoolNumOfRecords = "";
            strMinNumOfRecords = "";

            LOV = new List<string>();
            LOV_OptExpr = new List<string>();

            dictDefaultValuePerRecord = new Dictionary<int, string>();
            dictDefaultValuePerEmbeddedRecord = new Dictionary<string, string>();
            strInitialize = "";

            strOptionDefaultValue = "";
            dictOptionDefaultValuePerEmbeddedRecord = new Dictionary<string, string>();
            dictOptionDefaultValuePerRecord = new Dictionary<int, string>();


            m_FieldName_node = null;
            m_IsVisible_node = null;
            m_DefaultValue_node = null;
            m_MaxValue_node = null;
            m_MinValue_node = null;
            m_StepSize_node = null;
            m_LOV_node = null;
            m_MaxNumOfRecords_node = null;
            m_MaxpoolNumOfRecords_node = null;
            m_MinNumOfRecords_node = null;
            m_DefaultNumOfRecords_node = null;
            m_DefaultValuePerRecord_node = null;
            m_Initialize_node = null;

            m_Option_node = null;
            m_OptionDefaultValue_node = null;
            m_OptionDefaultValuePerRecord_node = null;

            // When the switch is on, the decryptor's returned document replaces the empty
            // XmlDocument created above.
            if (EncryptionEnabled.Enabled) 
            {
                TornevanCryptoLib.TornevanXMLEncryptDecrypt tieringDecryptor = new TornevanCryptoLib.TornevanXMLEncryptDecrypt();
                m_ModelTieringFile = tieringDecryptor.DecryptXMLFile(m_strFilename);
            }
            else
            {
                // With no resolver, Load does not fetch external DTDs or entities referenced by
                // the file.
                m_ModelTieringFile.XmlResolver = null;
                m_ModelTieringFile.Load(m_strFilename);
            }
        }

        public String FieldName
        {
            get { return strFieldName; }
        }

        /// <summary>
        /// The setter only changes the cached value; the next lookup overwrites it.
        /// </summary>
        public String IsVisible
        {
            get { return strIsVisible; }
            set { strIsVisible = value; }
        }

        public String IsVisible_OptExpr
        {
            get { return strIsVisible_OptExpr; }
        }

        public String DefaultValue
        {
            get { return strDefaultValue; }
        }

        public String OptionDefaultValue
        {
            get { return strOptionDefaultValue; }
        }

        public String MaxValue
        {
            get { return strMaxValue; }
        }

        public String MinValue
        {
            get { return strMinValue; }
        }

        public String StepSize
        {
            get { return strStepSize; }
        }

        /// <summary>
        /// The setter swaps the list reference, and later lookups call Clear and Add on whatever
        /// list was assigned, so a caller's list passed in here gets emptied and refilled.
        /// </summary>
        public List<String> ListOfValues
        {
            get
            {
                return LOV;
            }
            set
            {
                LOV = value;
            }
        }

        public List<String> ListOfValuesOptions
        {
            get { return LOV_OptExpr; }
        }

        public String MaxNumOfRecords
        {
            get { return strMaxNumOfRecords; }
        }

        public String MaxpoolNumOfRecords
        {
            get { return strMaxpoolNumOfRecords; }
        }

        public String MinNumOfRecords
        {
            get { return strMinNumOfRecords; }
        }

        public String DefaultNumOfRecords
        {
            get { return strDefaultNumOfRecords; }
        }

        public Initialization Initialize
        {
            get
            {
                // Matching is exact and case-sensitive; any other text, including the empty string
                // left when no Initialize element exists, maps to NewOnly.
                switch( strInitialize )
                {
                    case "NewOnly":
                        return Initialization.NewOnly;                        
                    case "OpenOnly":
                        return Initialization.OpenOnly;
                    case "NewAndOpen":
                        return Initialization.NewAndOpen;
                    default:
                        return Initialization.NewOnly;
                }

            }
        }

        public String FieldOptionName
        {
            get { return strOptionNode_NameAttr; }
        }

        public Dictionary<int, string> DefaultValuePerRecord
        {
            get { return dictDefaultValuePerRecord; }
        }

        public Dictionary<int, string> OptionDefaultValuePerRecord
        {
            get { return dictOptionDefaultValuePerRecord; }
        }

        public Dictionary<string, string> DefaultValuePerEmbeddedRecord
        {
            get { return dictDefaultValuePerEmbeddedRecord; }
        }

        public Dictionary<string, string> OptionDefaultValuePerEmbeddedRecord
        {
            get { return dictOptionDefaultValuePerEmbeddedRecord; }
        }

        public static int MaxNumOfComboOpts
        {
            get { return MAX_NUM_OF_COMBO_OPTS; }
        }

        public enum Initialization { NewOnly, OpenOnly, NewAndOpen };

        /// <summary>
        /// Wraps a value as an XPath string literal so quotes inside it cannot end the literal
        /// early. "abc" gives 'abc'; O'Neil gives "O'Neil" in double quotes; a'b"c has both, so it
        /// becomes concat('a',"'",'b"c'). Null is treated as the empty string.
        /// </summary>
        private static string XPathLiteral(string value)
        {
            if (value == null)
                value = "";
            if (value.IndexOf('\'') < 0)
                return "'" + value + "'";
            if (value.IndexOf('"') < 0)
                return "\"" + value + "\"";
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        /// <summary>
        /// Splits every option name of the model on '+', trims each part and collects the distinct
        /// parts, then checks the trimmed strOption against them. For names "A + B" and "C" the
        /// parts are A, B and C, so "B" returns true. The match is case-sensitive, and a null
        /// strOption throws.
        /// </summary>
        public bool IsOptionAvailableForModel(String strModelNumber, String strOption)
        {
            List<string> listOfAvailableOptions = new List<string>();
            List<string> listOfAvailableAndCombinedOptions = new List<string>();
            string[] split;
            char[] charSeparators = new char[] { '+' };
            bool isOptionAvailable = false;

            listOfAvailableOptions = this.AllAvailableOptionsForModel(strModelNumber);
            foreach (string availOpt in listOfAvailableOptions)
            {
                split = availOpt.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);
                foreach (string opt in split)
                {
                    if (!listOfAvailableAndCombinedOptions.Contains(opt.Trim()))
                        listOfAvailableAndCombinedOptions.Add(opt.Trim());
                }
            }
            if (listOfAvailableAndCombinedOptions.Contains(strOption.Trim()))
                isOptionAvailable = true;
            return isOptionAvailable;
        }

        
        /// <summary>
        /// Returns the name attribute of every Option child of the matching Model, whatever its
        /// type, in document order; an unknown model gives an empty list, and an Option without a
        /// name attribute throws.
        /// </summary>
        public List<String> AllAvailableOptionsForModel(String strModelNumber)
        {
            List<string> retVal = new List<string>();

            XmlNodeList nodeList = m_ModelTieringFile.SelectNodes("/Models/Model[@name=" + XPathLiteral(strModelNumber) + "]/Option");
            if (nodeList.Count > 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    retVal.Add(node.Attributes["name"].Value);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns a fixed 150-slot array whose leading slots hold the model's CombinedOptions
        /// names whose every part is enabled, and whose remaining slots are null. Names with more
        /// parts come first, and names with equal part counts come in descending string order, so
        /// "A+B+C" precedes "A+B".
        /// </summary>
        public String[] GetApplicableCombinedOptions(String strModelNumber, Dictionary<string, bool> enabledOptList)
        {
            string[] retVal = new string[MAX_NUM_OF_COMBO_OPTS];
            string[] sortedOptions = new string[MAX_NUM_OF_COMBO_OPTS];
            string optionName;

            XmlNodeList nodeList = m_ModelTieringFile.SelectNodes("/Models/Model[@name=" + XPathLiteral(strModelNumber) + "]/Option[@type='CombinedOptions']");
            if (nodeList.Count > 0)
            {
                int index =0;
                foreach (XmlNode node in nodeList)
                {
                    optionName = node.Attributes["name"].Value;
                    // The part count is prefixed, padded to ten digits, so that sorting groups
                    // options by size. For example "A+B" is stored as "0000000002+A+B". More than
                    // MAX_NUM_OF_COMBO_OPTS matching nodes overflow the array.
                    sortedOptions[index++] = SplitAndCount(optionName).ToString("D10") + "+" + optionName;
                }
            }
            // Unused slots are null and sort before any string, so after the reverse they sit at
            // the end and are skipped below.
            Array.Sort<string>(sortedOptions);
            Array.Reverse(sortedOptions);
            int count = 0;
            foreach (string s in sortedOptions)
            {
                if (s != null)
                {
                    // The count prefix contains no '+', so taking everything after the first '+'
                    // returns the original option name.
                    string comboOption = s.Substring(s.IndexOf("+") + 1);
                    if (IsCombinedOptionApplicable(comboOption, enabledOptList))
                        retVal[count++] = comboOption;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Every '+'-separated part must be a key in enabledOptList with the value true; a missing
        /// key counts as false. Parts are not trimmed here, unlike in IsOptionAvailableForModel. A
        /// name with no parts returns true.
        /// </summary>
        private bool IsCombinedOptionApplicable(string combinedOption, Dictionary<string, bool> enabledOptList)
        {
            bool retval = true;
            bool isValid = false;
            string[] split;
            char[] charSeparators = new char[] { '+' };
            split = combinedOption.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);
            foreach (string opt in split)
            {
                isValid = false;
                if (enabledOptList.ContainsKey(opt))
                    isValid = enabledOptList[opt];
                retval = retval && isValid;
            }
            return retval;
        }

        /// <summary>
        /// Counts only non-empty parts, so "A++B" gives 2.
        /// </summary>
        private int SplitAndCount(string comboOption)
        {
            string[] split;
            char[] charSeparators = new char[] { '+' };
            split = comboOption.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);
            return split.Length;
        }

        /// <summary>
        /// Returns the name of each Field under the model's SpecialFields element of type Ergo, in
        /// document order; an unknown model gives an empty list.
        /// </summary>
        public List<String> AllErgoFields(String strModelNumber)
        {
            List<string> retVal = new List<string>();

            XmlNodeList nodeList = m_ModelTieringFile.SelectNodes("/Models/Model[@name=" + XPathLiteral(strModelNumber) + "]/SpecialFields[@type='Ergo']/Field");
            if (nodeList.Count > 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    retVal.Add(node.Attributes["name"].Value);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns the name of each Option under the model's FactoryCustomization element; an
        /// unknown model gives an empty list.
        /// </summary>
        public List<String> AllFactoryCustomizationOptions(String strModelNumber)
        {
            List<string> retVal = new List<string>();

            XmlNodeList nodeList = m_ModelTieringFile.SelectNodes("/Models/Model[@name=" + XPathLiteral(strModelNumber) + "]/FactoryCustomization/Option");
            if (nodeList.Count > 0)
            {
                foreach (XmlNode node in nodeList)
                {
                    retVal.Add(node.Attributes["name"].Value);
                }
            }
            return retVal;
        }

        /// <summary>
        /// First looks for a Model with this name, then for a Feature with this name under any
        /// Model. Either lookup goes through GetFieldFromTieringFile, so on success the properties
        /// describe the matched element's children, and a failed second attempt leaves the state
        /// reset.
        /// </summary>
        public bool FindModel(string strModelNumber)
        {
            bool retVal = false;
            string strModelsToSearchFor = "/Models/Model[@name=" + XPathLiteral(strModelNumber) + "]";
            retVal = this.GetFieldFromTieringFile(strModelsToSearchFor);
            if (!retVal)
            {
                strModelsToSearchFor = "/Models/Model/Feature[@name=" + XPathLiteral(strModelNumber) + "]";
                retVal = this.GetFieldFromTieringFile(strModelsToSearchFor);
            }
            return retVal;
        }

        /// <summary>
        /// Returns true when the XPath matches at least one node, false when nothing matches or any
        /// exception is thrown while reading. With several matches, nodes are read in document
        /// order: scalar values are overwritten by each later node that has the element, while
        /// lists and dictionaries accumulate across nodes. A repeated record key makes Add throw,
        /// and the catch then returns false with the state partly filled.
        /// </summary>
        public bool GetFieldFromTieringFile( String strFieldToRetrieve)
        {   bool retVal = false;
        try
        {
            m_strFieldToRetrieve = strFieldToRetrieve;
            // The query runs before the reset below, so an invalid XPath throws here and the
            // previous lookup's values stay in place while the method returns false.
            m_field_node_list = m_ModelTieringFile.SelectNodes(m_strFieldToRetrieve);

            // Cleared before reading so that values from the previous lookup cannot leak into
            // elements this node does not have.
            strFieldName = "";
            strIsVisible = "";
            strIsVisible_OptExpr = "";
            strDefaultValue = "";
            strMaxValue = "";
            strMinValue = "";
            strStepSize = "";
            strMaxNumOfRecords = "";
            strMaxpoolNumOfRecords = "";
            strMinNumOfRecords = "";
            strDefaultNumOfRecords = "";
            strInitialize = "";

            LOV.Clear();
            LOV_OptExpr.Clear();

            dictDefaultValuePerRecord.Clear();
            dictDefaultValuePerEmbeddedRecord.Clear();

            m_FieldName_node = null;
            m_IsVisible_node = null;
            m_DefaultValue_node = null;
            m_MaxValue_node = null;
            m_MinValue_node = null;
            m_StepSize_node = null;
            m_LOV_node = null;
            m_MaxNumOfRecords_node = null;
            m_MaxpoolNumOfRecords_node = null;
            m_MinNumOfRecords_node = null;
            m_DefaultNumOfRecords_node = null;
            m_DefaultValuePerRecord_node = null;
            m_Initialize_node = null;
            m_Option_node = null;
            strOptionNode_NameAttr = "";
            m_OptionDefaultValue_node = null;
            strOptionDefaultValue = "";
            m_OptionDefaultValuePerRecord_node = null;

            dictOptionDefaultValuePerEmbeddedRecord.Clear();
            dictOptionDefaultValuePerRecord.Clear();

            // No match returns false with every value already reset to empty.
            if (m_field_node_list.Count > 0)
                
            {                
                foreach (XmlNode misc_node in m_field_node_list)
                {
                    
                    // These relative paths only look at direct children of the matched node.
                    m_FieldName_node = misc_node.SelectSingleNode("FieldUIName");
                    if (m_FieldName_node != null)
                        strFieldName = m_FieldName_node.InnerText;

                    m_IsVisible_node = misc_node.SelectSingleNode("IsVisible");
                    if (m_IsVisible_node != null)
                    {
                        strIsVisible = m_IsVisible_node.InnerText;
                        // When IsVisible has any attribute, an attribute named option is expected;
                        // without it, reading Value throws and the lookup returns false.
                        if (m_IsVisible_node.Attributes.Count > 0)
                            strIsVisible_OptExpr = m_IsVisible_node.Attributes["option"].Value;
                        else
                            strIsVisible_OptExpr = "";

                    }

                    m_DefaultValue_node = misc_node.SelectSingleNode("DefaultValue");
                    if (m_DefaultValue_node != null)
                        strDefaultValue = m_DefaultValue_node.InnerText;

                    m_MaxValue_node = misc_node.SelectSingleNode("MaxValue");
                    if (m_MaxValue_node != null)
                        strMaxValue = m_MaxValue_node.InnerText;

                    m_MinValue_node = misc_node.SelectSingleNode("MinValue");
                    if (m_MinValue_node != null)
                        strMinValue = m_MinValue_node.InnerText;

                    m_StepSize_node = misc_node.SelectSingleNode("StepSize");
                    if (m_StepSize_node != null)
                        strStepSize = m_StepSize_node.InnerText;

                    m_LOV_node = misc_node.SelectSingleNode("ListOfValues");
                    if (m_LOV_node != null)
                    {
                        // Iterates all child nodes but keeps only those named Value, so other
                        // children are ignored and LOV and LOV_OptExpr stay the same length.
                        foreach (XmlNode node in m_LOV_node)
                        {
                            if (node.Name == "Value")
                            {
                                LOV.Add(node.InnerText);
                                if (node.Attributes.Count > 0)
                                    LOV_OptExpr.Add(node.Attributes["option"].Value);
                                else
                                    LOV_OptExpr.Add("");
                            }
                        }
                    }

                    m_MaxNumOfRecords_node = misc_node.SelectSingleNode("MaxNumOfRecords");
                    if (m_MaxNumOfRecords_node != null)
                        strMaxNumOfRecords = m_MaxNumOfRecords_node.InnerText;

                    m_MaxpoolNumOfRecords_node = misc_node.SelectSingleNode("MaxpoolNumOfRecords");
                    if (m_MaxpoolNumOfRecords_node != null)
                        strMaxpoolNumOfRecords = m_MaxpoolNumOfRecords_node.InnerText;

                    m_MinNumOfRecords_node = misc_node.SelectSingleNode("MinNumOfRecords");
                    if (m_MinNumOfRecords_node != null)
                        strMinNumOfRecords = m_MinNumOfRecords_node.InnerText;

                    m_DefaultValuePerRecord_node = misc_node.SelectSingleNode("DefaultValuePerRecord");
                    if (m_DefaultValuePerRecord_node != null)
                    {
                        foreach (XmlNode node in m_DefaultValuePerRecord_node.SelectNodes("*"))
                        {
                            // Only element children are read, so comments are skipped. A record
                            // with EmbeddedRecord children is stored only by its embedded entries,
                            // under a "record_embedded" key. A record without them is stored by its
                            // number alone.
                            if (node.SelectSingleNode("EmbeddedRecord") != null)
                            {
                                //  record and embedded record numbers counting from (0)
                                foreach (XmlNode node1 in node.SelectNodes("*"))
                                {
                                    // Every element child of the record is treated as an embedded
                                    // record and needs a numeric number attribute; a non-numeric
                                    // value makes Convert.ToInt32 throw. For example, record
                                    // number 2 with embedded number 3 gives the key "1_2".
                                    this.dictDefaultValuePerEmbeddedRecord.Add(Convert.ToString(Convert.ToInt32(node.Attributes["number"].InnerText) - 1) + "_" + Convert.ToString(Convert.ToInt32(node1.Attributes["number"].InnerText) - 1), node1.InnerText.Trim());
                                }
                            }
                            else
                            {
                                //  record number counting from (0)
                                this.dictDefaultValuePerRecord.Add(Convert.ToInt32(node.Attributes["number"].InnerText) - 1, node.InnerText.Trim());
                            }
                        }
                    }
                    m_DefaultNumOfRecords_node = misc_node.SelectSingleNode("DefaultNumOfRecords");
                    if (m_DefaultNumOfRecords_node != null)
                        strDefaultNumOfRecords = m_DefaultNumOfRecords_node.InnerText;                    
                    m_Initialize_node = misc_node.SelectSingleNode("Initialize");
                    if (m_Initialize_node != null)
                        strInitialize = m_Initialize_node.InnerText;


                    // Only the first Option child is read; its defaults go into the separate
                    // option properties and dictionaries, not the field-level ones.
                    m_Option_node = misc_node.SelectSingleNode("Option");

                    if (m_Option_node != null)
                    {
                        // When the Option element has attributes, a name attribute is expected;
                        // without one, reading Value throws.
                        if (m_Option_node.Attributes.Count > 0)
                            strOptionNode_NameAttr = m_Option_node.Attributes["name"].Value;
                        else
                            strOptionNode_NameAttr = "";

                        m_OptionDefaultValue_node = m_Option_node.SelectSingleNode("DefaultValue");
                        if (m_OptionDefaultValue_node != null)
                            strOptionDefaultValue = m_OptionDefaultValue_node.InnerText;

                        m_OptionDefaultValuePerRecord_node = m_Option_node.SelectSingleNode("DefaultValuePerRecord");
                        if (m_OptionDefaultValuePerRecord_node != null)
                        {
                            foreach (XmlNode node in m_OptionDefaultValuePerRecord_node.SelectNodes("*"))
                            {
                                if (node.SelectSingleNode("EmbeddedRecord") != null)
                                {
                                    //  record and embedded record numbers counting from (0)
                                    foreach (XmlNode node1 in node.SelectNodes("*"))
                                    {
                                        // Uses the same zero-based "record_embedded" key scheme as
                                        // the field-level dictionary above.
                                        this.dictOptionDefaultValuePerEmbeddedRecord.Add(Convert.ToString(Convert.ToInt32(node.Attributes["number"].InnerText) - 1) + "_" + Convert.ToString(Convert.ToInt32(node1.Attributes["number"].InnerText) - 1), node1.InnerText.Trim());
                                    }
                                }
                                else
                                {
                                    //  record number counting from (0)
                                    this.dictOptionDefaultValuePerRecord.Add(Convert.ToInt32(node.Attributes["number"].InnerText) - 1, node.InnerText.Trim());
                                }
                            }
                        }
                    }
                }
                 // Set even if the matched nodes had none of the expected children, since a match
                 // alone counts as success.
                 retVal = true;
            }
            else
            {
                retVal = false;
            }
        }
        catch (Exception)
        {

        }
            return retVal;
        }


        private int GetIndex(List<string> LOV, String y)
        {
            int index = -1;
            int idx = -1;

            string x;
            string newY;
            char tabChar = '\t'; //your first invalid character
            char nobreakSpaceChar = '\u00A0'; //your second invalid character
            char normalSpaceChar = ' '; //the replacement character

            foreach (string xY in LOV)
            {
                // Processing x
                x = xY.Trim();
                
                
                x = x.Replace(tabChar.ToString(), "");
                x = x.Replace(nobreakSpaceChar.ToString(), normalSpaceChar.ToString());
                // End of x

                // Processing y
                newY = y.Trim();

                // y is normalized again on every pass; the result is the same each time.
                newY = newY.Replace(tabChar.ToString(), "");
                newY = newY.Replace(nobreakSpaceChar.ToString(), normalSpaceChar.ToString());
                // End of y

                idx++;
                if (x == newY)
                {
                    index = idx;
                    break;
                }
            }

            return index;
        }

        /// <summary>
        /// Applies the same normalization as GetIndex to both strings and then compares them with
        /// ordinal, case-sensitive equality; a null argument throws.
        /// </summary>
        private bool SameStrings(String x, String y)
        {
            bool bRetVal = false;
            char tabChar = '\t'; //your first invalid character
            char nobreakSpaceChar = '\u00A0'; //your second invalid character
            char normalSpaceChar = ' '; //the replacement character (space)
            
            x = x.Trim();
            x = x.Replace(tabChar.ToString(), "");
            x = x.Replace(nobreakSpaceChar.ToString(), normalSpaceChar.ToString());

            y = y.Trim();
            y = y.Replace(tabChar.ToString(), "");
            y = y.Replace(nobreakSpaceChar.ToString(), normalSpaceChar.ToString());
            

            if (x == y)
            {
                bRetVal = true;
            }
            return bRetVal;

        }
    }
}
