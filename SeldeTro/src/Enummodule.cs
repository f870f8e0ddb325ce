/*
 * Declares the enums shared across the program. DocumentType numbers Active as 0, then Default and
 * Comparator, and ApplicationType starts CPS at 0. ApplicationMode values drive
 * AppInfoManager.AppMode, where CustomViewConfigurationMode forces the Secret view and only the
 * first two modes support undo.
 */
namespace SeldeTro
{
    public enum XmlFileType
    {
        ImpExp,
        CustomView
    }

    public enum SearchMode
    {
        UINamesOnly,
        UINamesAndUIValues
    }

    public enum FieldInfoType
    {
        Field,
        Record,
        Recordset,
    }

    public enum DocumentType
    {
        Active = 0,
        Default,
        Comparator
    }

    public enum FieldReportType
    {
        InvalidFld,
        ImpExp,
        DnD,
        Comparator,
    }

    public enum DifferentiatedUserViewType
    {
        Basic,
        Intermediate,
        Full,
        Secret,
        Depot,
        Labtool,
        Custom,
    }

    public enum ApplicationType
    {
        CPS = 0,
        LABTOOL,
        DEPOT
    }

    public enum ApplicationMode
    {
        CodeplugConfigurationMode,
        CodeplugComparisonMode,
        CustomViewConfigurationMode,
    }

    public enum StatusMsgType { Error, Warning, Info };
}
