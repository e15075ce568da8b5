/*
 * Observable list of VideoEntry objects that adds no members of its own.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;
namespace ZalnoNia;

    public class VideoEntryList : ObservableCollection< VideoEntry >
    {
        public VideoEntryList()
        {
        }
    }
