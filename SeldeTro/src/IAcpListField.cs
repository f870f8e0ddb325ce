/*
 * List fields that serialize their items provide a report string, which Utility.FormatFieldValue
 * uses in preference to ToString.
 */
namespace SeldeTro
{
    public interface IAcpListField
    {
        bool SerializeItems { get; }
        string BuildReportString();
    }
}
