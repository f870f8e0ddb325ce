/*
 * Handler signature for notifications that a fields report changed.
 */
namespace SeldeTro.FieldsReport
{
    public delegate void NotifyFieldsReportChangedEventHandler(object sender, NotifyFieldsReportChangedEventArgs e);
}
