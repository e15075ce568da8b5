/*
 * A ListBox that builds its own item containers with OverridesDefaultStyle set to true, so the
 * theme's default ListBoxItem style is not applied to them. The list's own horizontal and vertical
 * content alignment is copied onto each container twice: once when it is created and again when it
 * is prepared for an item.
 */
namespace ZalnoNia
{
    public class FvcListBox : System.Windows.Controls.ListBox
    {
        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            return new FvcListBoxItem()
            {
                HorizontalContentAlignment = base.HorizontalContentAlignment,
                VerticalContentAlignment   = base.VerticalContentAlignment,
            };
        }

        protected override void PrepareContainerForItemOverride(System.Windows.DependencyObject element, object item)
        {
            // The base call runs first so the alignment set afterwards is not replaced by the base
            // preparation.
            base.PrepareContainerForItemOverride(element, item);

            // The type test also covers items that are already ListBoxItems and serve as their own
            // containers, which GetContainerForItemOverride never built.
            if (element is System.Windows.Controls.ListBoxItem)
            {
                var lb_item = element as System.Windows.Controls.ListBoxItem;
                lb_item.HorizontalContentAlignment = base.HorizontalContentAlignment;
                lb_item.VerticalContentAlignment   = base.VerticalContentAlignment;
            }
        }

        internal class FvcListBoxItem : System.Windows.Controls.ListBoxItem
        {
            static FvcListBoxItem()
            {
                // A static constructor runs once for the type, so every FvcListBoxItem starts with
                // OverridesDefaultStyle true unless a local value overrides it.
                System.Windows.FrameworkElement.OverridesDefaultStyleProperty.OverrideMetadata(
                    typeof(FvcListBoxItem), 
                    new System.Windows.FrameworkPropertyMetadata(true));
            }
        }
    }
}
