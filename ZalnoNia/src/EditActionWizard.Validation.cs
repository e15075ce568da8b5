using System.Windows;
using System.Windows.Controls;

namespace ZalnoNia
{
    public partial class EditActionWizard
    {
        int m_ValidationErrors = 0;

        /// <summary>Counts the fields with a validation error; the wizard can't finish while any remain.</summary>
        private void OnErrorEvent(object sender, RoutedEventArgs e)
        {
            ValidationErrorEventArgs args = (ValidationErrorEventArgs)e;
            if (args.Action == ValidationErrorEventAction.Added)
                m_ValidationErrors++;
            else if (m_ValidationErrors > 0)
                m_ValidationErrors--;
            NamePage.CanFinish = m_ValidationErrors == 0;
        }
    }
}
