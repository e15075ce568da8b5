/*
 * A ListView that creates its own item containers with OverridesDefaultStyle set to true, so the
 * theme's default ListViewItem style is not applied. The view's horizontal and vertical content
 * alignment is pushed onto each container both at creation and during preparation.
 */
namespace ZalnoNia
{
    public class FvcListView : System.Windows.Controls.ListView
    {
        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            return new FvcListViewItem()
            {
                HorizontalContentAlignment = base.HorizontalContentAlignment,
                VerticalContentAlignment = base.VerticalContentAlignment,
            };
        }

        protected override void PrepareContainerForItemOverride(System.Windows.DependencyObject element, object item)
        {
            // The alignment is applied after the base preparation so that it is the last value
            // written.
            base.PrepareContainerForItemOverride(element, item);

            // The check lets items that are already ListViewItems, and act as their own
            // containers, get the same alignment.
            if (element is System.Windows.Controls.ListViewItem)
            {
                var lv_item = element as System.Windows.Controls.ListViewItem;
                lv_item.HorizontalContentAlignment = base.HorizontalContentAlignment;
                lv_item.VerticalContentAlignment = base.VerticalContentAlignment;
            }
        }

        internal class FvcListViewItem : System.Windows.Controls.ListViewItem
        {
            static FvcListViewItem()
            {
                // The metadata override is made once in the static constructor and applies to
                // every instance of this item type.
                System.Windows.FrameworkElement.OverridesDefaultStyleProperty.OverrideMetadata(
                    typeof(FvcListViewItem),
                    new System.Windows.FrameworkPropertyMetadata(true));
            }
        }
    }
}
