namespace FvcLicensing
{
    // The older licensing namespace; CVideoSelection.cs, ImportCallback.cs and MainWindow.xaml.cs
    // still import it, and all of its types now live in ZalnoNia.Licensing.
    internal static class NamespaceMarker
    {
    }
}
