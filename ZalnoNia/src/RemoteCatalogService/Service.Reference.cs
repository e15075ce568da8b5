/*
 * Three data contract classes for a video catalog service: a clip (a time span tied to a file ID),
 * a search query, and the property filter nested inside that query. Each class keeps its values in
 * private backing fields that the data contract serializer reaches through the public properties
 * marked as data members. Each also keeps unknown members in its ExtensionData slot. No class has
 * behaviour beyond storage: every setter compares the new value with the stored one and raises
 * PropertyChanged only when they differ, so bound views refresh just on real changes. VideoQuery
 * holds a VideoQueryProperties instance and an array of ExtendedVideoQuery, so serializing a query
 * walks that whole object graph.
 */
namespace ZalnoNia.RemoteCatalogService {
    /// <summary>
    /// Both DataContract and Serializable are applied. The data contract serializer uses only the
    /// DataMember properties, while formatters that honour Serializable copy the private fields
    /// directly, which is why the field attributes below matter too. DebuggerStepThrough makes the
    /// debugger step over these trivial accessors.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="VideoClip", Namespace="http://schemas.datacontract.org/2004/07/VideoCatalogService")]
    public class VideoClip : object, global::System.Runtime.Serialization.IExtensibleDataObject, global::System.ComponentModel.INotifyPropertyChanged {
        
        /// <summary>
        /// NonSerialized keeps the extension bag out of field-based formatting. The data contract
        /// serializer fills and writes this bag through IExtensibleDataObject instead, so members
        /// this contract does not declare survive a read-modify-write round trip.
        /// </summary>
        [global::System.NonSerializedAttribute()]
        private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        /// <summary>
        /// OptionalField lets field-based formatters read older data that lacks this field and
        /// leave it at its default (0.0 here) instead of failing. Every data field in these classes
        /// carries the same attribute for the same reason.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private double EndTimeField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int IDField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private double StartTimeField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private long VideoFileIDField;
        
        /// <summary>
        /// Browsable(false) hides the extension bag from property grids. Its setter raises no
        /// change event, unlike the data properties, because this bag is serializer plumbing rather
        /// than bound data.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <summary>
        /// With no Name given, the wire element name is the property name, so renaming this
        /// property changes the contract. With no Order given, the serializer writes members
        /// alphabetically (EndTime, ID, StartTime, VideoFileID), whatever order they are declared
        /// in.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public double EndTime {
            get {
                return this.EndTimeField;
            }
            set {
                // double.Equals treats two NaN values as equal and 0.0 as equal to -0.0. For
                // example, with EndTime at 0.0, setting -0.0 raises nothing, while setting 12.5
                // stores it and raises "EndTime" once.
                if ((this.EndTimeField.Equals(value) != true)) {
                    this.EndTimeField = value;
                    this.RaisePropertyChanged("EndTime");
                }
            }
        }
        
        /// <summary>
        /// The clip ID is an int, while VideoFileID below is a long, so the two identifiers have
        /// different ranges on the wire.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int ID {
            get {
                return this.IDField;
            }
            set {
                if ((this.IDField.Equals(value) != true)) {
                    this.IDField = value;
                    // The string passed here must match the property name exactly. Listeners match
                    // on it, and renaming the property without updating the literal silently
                    // breaks their notifications.
                    this.RaisePropertyChanged("ID");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public double StartTime {
            get {
                return this.StartTimeField;
            }
            set {
                if ((this.StartTimeField.Equals(value) != true)) {
                    this.StartTimeField = value;
                    this.RaisePropertyChanged("StartTime");
                }
            }
        }
        
        /// <summary>
        /// If this element is absent from an incoming message, the field stays at 0, because data
        /// members are not required by default.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public long VideoFileID {
            get {
                return this.VideoFileIDField;
            }
            set {
                if ((this.VideoFileIDField.Equals(value) != true)) {
                    this.VideoFileIDField = value;
                    this.RaisePropertyChanged("VideoFileID");
                }
            }
        }
        
        /// <summary>
        /// The event is not serialized as a data member. After deserialization it starts with no
        /// subscribers, so listeners must attach again to the new instance.
        /// </summary>
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Every setter funnels through this helper once it has decided a real change happened.
        /// Being protected, it also lets subclasses raise notifications for their own properties.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName) {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot cause a NullReferenceException. With no
            // subscribers the method does nothing.
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// A query record. If any element is missing from an incoming message, its member stays at its
    /// default: null for the arrays, the string and Properties, and false for the three flags.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="VideoQuery", Namespace="http://schemas.datacontract.org/2004/07/VideoCatalogService")]
    public class VideoQuery : object, global::System.Runtime.Serialization.IExtensibleDataObject, global::System.ComponentModel.INotifyPropertyChanged {
        
        /// <summary>
        /// Same arrangement as in VideoClip: field-based formatters skip this bag, and the data
        /// contract serializer manages it through IExtensibleDataObject.
        /// </summary>
        [global::System.NonSerializedAttribute()]
        private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        /// <summary>
        /// These arrays are stored by reference with no copy, so a caller that keeps the array and
        /// edits it later changes the query without any notification.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string[] ExcludeKeywordsField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private long[] IncludeActorsField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private long[] IncludeArchivesField;
        
        /// <summary>
        /// Each element is itself a data contract and is serialized in place as part of this
        /// query's graph. A null array is written as null, which is different from an empty array.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private ExtendedVideoQuery[] IncludeExtendedPropertiesField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string[] IncludeKeywordsField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string IncludeSubtitleField;
        
        /// <summary>
        /// The three flags default to false and are independent of each other. Each setter compares
        /// values with bool.Equals, so setting a flag to its current value raises nothing.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsIncludeCategoriesANDField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsIncludeExtendedPropertiesANDField;

        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool IsIncludeKeywordsANDField;

        /// <summary>
        /// The nested filter object is held by reference. Changes made to its own properties raise
        /// its PropertyChanged event, not this query's.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private VideoQueryProperties PropertiesField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string[] ExcludeKeywords {
            get {
                return this.ExcludeKeywordsField;
            }
            set {
                // Array and string members use reference equality, not content equality. For
                // example, assigning new string[] { "a" } over an existing { "a" } still raises
                // "ExcludeKeywords", while changing an element of the current array raises
                // nothing.
                if ((object.ReferenceEquals(this.ExcludeKeywordsField, value) != true)) {
                    this.ExcludeKeywordsField = value;
                    this.RaisePropertyChanged("ExcludeKeywords");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public long[] IncludeActors {
            get {
                return this.IncludeActorsField;
            }
            set {
                // Assigning the same array instance again is ignored. A caller that edits
                // IncludeActors in place and wants listeners updated must assign a new array.
                if ((object.ReferenceEquals(this.IncludeActorsField, value) != true)) {
                    this.IncludeActorsField = value;
                    this.RaisePropertyChanged("IncludeActors");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public long[] IncludeArchives {
            get {
                return this.IncludeArchivesField;
            }
            set {
                if ((object.ReferenceEquals(this.IncludeArchivesField, value) != true)) {
                    this.IncludeArchivesField = value;
                    this.RaisePropertyChanged("IncludeArchives");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public ExtendedVideoQuery[] IncludeExtendedProperties {
            get {
                return this.IncludeExtendedPropertiesField;
            }
            set {
                if ((object.ReferenceEquals(this.IncludeExtendedPropertiesField, value) != true)) {
                    this.IncludeExtendedPropertiesField = value;
                    this.RaisePropertyChanged("IncludeExtendedProperties");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string[] IncludeKeywords {
            get {
                return this.IncludeKeywordsField;
            }
            set {
                if ((object.ReferenceEquals(this.IncludeKeywordsField, value) != true)) {
                    this.IncludeKeywordsField = value;
                    this.RaisePropertyChanged("IncludeKeywords");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string IncludeSubtitle {
            get {
                return this.IncludeSubtitleField;
            }
            set {
                // Strings are compared by reference too. A subtitle with equal text but built at
                // run time, for example by concatenation, counts as a change and raises
                // "IncludeSubtitle" even though the content is the same.
                if ((object.ReferenceEquals(this.IncludeSubtitleField, value) != true)) {
                    this.IncludeSubtitleField = value;
                    this.RaisePropertyChanged("IncludeSubtitle");
                }
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsIncludeCategoriesAND {
            get {
                return this.IsIncludeCategoriesANDField;
            }
            set {
                if ((this.IsIncludeCategoriesANDField.Equals(value) != true)) {
                    this.IsIncludeCategoriesANDField = value;
                    this.RaisePropertyChanged("IsIncludeCategoriesAND");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsIncludeExtendedPropertiesAND {
            get {
                return this.IsIncludeExtendedPropertiesANDField;
            }
            set {
                if ((this.IsIncludeExtendedPropertiesANDField.Equals(value) != true)) {
                    this.IsIncludeExtendedPropertiesANDField = value;
                    this.RaisePropertyChanged("IsIncludeExtendedPropertiesAND");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsIncludeKeywordsAND {
            get {
                return this.IsIncludeKeywordsANDField;
            }
            set {
                if ((this.IsIncludeKeywordsANDField.Equals(value) != true)) {
                    this.IsIncludeKeywordsANDField = value;
                    this.RaisePropertyChanged("IsIncludeKeywordsAND");
                }
            }
        }

        /// <summary>
        /// Setting null clears the nested filter and raises "Properties" only if a filter was set
        /// before. When serialized, a null member is written as nil rather than left out.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public VideoQueryProperties Properties {
            get {
                return this.PropertiesField;
            }
            set {
                if ((object.ReferenceEquals(this.PropertiesField, value) != true)) {
                    this.PropertiesField = value;
                    this.RaisePropertyChanged("Properties");
                }
            }
        }
        
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// A flat record of the property values VideoQuery carries. It mixes identifiers, file facts,
    /// descriptive text and rating fields, and every one of them falls back to its type default
    /// when missing from a message.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.SerializableAttribute()]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="VideoQueryProperties", Namespace="http://schemas.datacontract.org/2004/07/VideoCatalogService")]
    public class VideoQueryProperties : object, global::System.Runtime.Serialization.IExtensibleDataObject, global::System.ComponentModel.INotifyPropertyChanged {
        
        /// <summary>
        /// As in the other two contracts, field-based formatting skips this bag, and the data
        /// contract serializer carries the unknown members through it.
        /// </summary>
        [global::System.NonSerializedAttribute()]
        private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DescriptionField;

        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string FilePathField;
        
        /// <summary>
        /// FileSize and ID are longs, while Genre, Rating and VideoID are ints. Values beyond the
        /// int range therefore fit only the long members.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private long FileSizeField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int GenreField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private long IDField;
        
        /// <summary>
        /// When absent from a message, IndexTime stays at DateTime.MinValue, not at null, because
        /// DateTime is a value type here.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime IndexTimeField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private double LengthSecondsField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string LinkField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int RatingField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string RatingCompareField;

        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SHA256Field;

        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TitleField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int VideoIDField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Description {
            get {
                return this.DescriptionField;
            }
            set {
                if ((object.ReferenceEquals(this.DescriptionField, value) != true)) {
                    this.DescriptionField = value;
                    this.RaisePropertyChanged("Description");
                }
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string FilePath {
            get {
                return this.FilePathField;
            }
            set {
                if ((object.ReferenceEquals(this.FilePathField, value) != true)) {
                    this.FilePathField = value;
                    this.RaisePropertyChanged("FilePath");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public long FileSize {
            get {
                return this.FileSizeField;
            }
            set {
                if ((this.FileSizeField.Equals(value) != true)) {
                    this.FileSizeField = value;
                    this.RaisePropertyChanged("FileSize");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int Genre {
            get {
                return this.GenreField;
            }
            set {
                if ((this.GenreField.Equals(value) != true)) {
                    this.GenreField = value;
                    this.RaisePropertyChanged("Genre");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public long ID {
            get {
                return this.IDField;
            }
            set {
                if ((this.IDField.Equals(value) != true)) {
                    this.IDField = value;
                    this.RaisePropertyChanged("ID");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime IndexTime {
            get {
                return this.IndexTimeField;
            }
            set {
                // DateTime.Equals compares only ticks and ignores Kind. Setting the same instant
                // with a different Kind (Local versus Utc) therefore stores nothing and raises no
                // event, and the old Kind is kept.
                if ((this.IndexTimeField.Equals(value) != true)) {
                    this.IndexTimeField = value;
                    this.RaisePropertyChanged("IndexTime");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public double LengthSeconds {
            get {
                return this.LengthSecondsField;
            }
            set {
                // As with the clip times, a NaN assigned over a NaN is treated as unchanged. For
                // example, going from 90.0 to 90.0 raises nothing, and going from 90.0 to 95.5
                // raises "LengthSeconds".
                if ((this.LengthSecondsField.Equals(value) != true)) {
                    this.LengthSecondsField = value;
                    this.RaisePropertyChanged("LengthSeconds");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Link {
            get {
                return this.LinkField;
            }
            set {
                if ((object.ReferenceEquals(this.LinkField, value) != true)) {
                    this.LinkField = value;
                    this.RaisePropertyChanged("Link");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int Rating {
            get {
                return this.RatingField;
            }
            set {
                if ((this.RatingField.Equals(value) != true)) {
                    this.RatingField = value;
                    this.RaisePropertyChanged("Rating");
                }
            }
        }
        
        /// <summary>
        /// RatingCompare is a free string with no validation in this class. Whatever text is set is
        /// sent unchanged next to the numeric Rating.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string RatingCompare {
            get {
                return this.RatingCompareField;
            }
            set {
                if ((object.ReferenceEquals(this.RatingCompareField, value) != true)) {
                    this.RatingCompareField = value;
                    this.RaisePropertyChanged("RatingCompare");
                }
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string SHA256 {
            get {
                return this.SHA256Field;
            }
            set {
                // The SHA256 string is stored as given. Its case, length or format is not checked
                // here, and the change check looks only at the instance, not the text.
                if ((object.ReferenceEquals(this.SHA256Field, value) != true)) {
                    this.SHA256Field = value;
                    this.RaisePropertyChanged("SHA256");
                }
            }
        }

        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Title {
            get {
                return this.TitleField;
            }
            set {
                if ((object.ReferenceEquals(this.TitleField, value) != true)) {
                    this.TitleField = value;
                    this.RaisePropertyChanged("Title");
                }
            }
        }
        
        /// <summary>
        /// VideoID is an int, unlike the long ID above. A caller copying between the two must keep
        /// values within the int range.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int VideoID {
            get {
                return this.VideoIDField;
            }
            set {
                if ((this.VideoIDField.Equals(value) != true)) {
                    this.VideoIDField = value;
                    this.RaisePropertyChanged("VideoID");
                }
            }
        }

        /// <summary>
        /// As in the other contracts, subscribers are not carried across serialization. A
        /// deserialized instance has none until listeners attach again.
        /// </summary>
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This class has its own helper rather than a shared base class, so each of the three
        /// contracts raises notifications on its own.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName) {
            // The local copy guards against a handler being removed between the check and the
            // call. The event arguments carry only the property name, so listeners must read the
            // new value back from the property.
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
