/*
 * Declares the callback signature used to report item clicks with ItemClickEventArgs.
 */
namespace mixibrowse
{
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);
}
