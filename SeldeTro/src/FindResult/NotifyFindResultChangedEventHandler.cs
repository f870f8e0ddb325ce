/*
 * Handler signature for notifications that find results changed.
 */
namespace SeldeTro.FindResult
{
    public delegate void NotifyFindResultChangedEventHandler(object sender, NotifyFindResultChangedEventArgs e);
}
