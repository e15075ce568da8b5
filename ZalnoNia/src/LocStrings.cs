/*
 * Holds fixed English text for error dialogs as static read-only strings.
 */
namespace ZalnoNia
{
    class LocStrings
    {
        public LocStrings()
        {
        }

        public static readonly string __dlg_error_title = "Error";
        public static readonly string __dlg_error_keyword_no_selected_thumb = "Please select a video scene thumbnai first";
    }
}
