/*
 * Contract for reading one field's settings from a tiering file; every setting, numeric ones
 * included, is exposed as a string, plus a list of values.
 */
using System.Collections.Generic;

namespace SeldeTro
{
    public interface IAcpModelTiering
    {
        bool GetFieldFromTieringFile(string strFieldToRetrieve);
        string FieldName { get; }
        string IsVisible { get; }
        string DefaultValue { get; }
        string MaxValue { get; }
        string MinValue { get; }
        string StepSize { get; }
        List<string> ListOfValues { get; }
    }
}
