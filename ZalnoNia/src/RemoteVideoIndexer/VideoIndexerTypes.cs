/*
 * Defines the data contract types that the remote video indexer service and this client exchange
 * through WCF serialization. IndexerUpdate is the item type GetUpdates returns, carrying a
 * progress count, an error message, a frame number, a sample time and an image byte array with its
 * dimensions. VideoMetadataResult groups a success flag, an error text, title, description, rating
 * and keywords with a list of VideoMetadataProperty name/value entries. TranscriptionSegment holds
 * one span of text between a start and an end value. The types hold data only, with no validation
 * or logic.
 */
namespace ZalnoNia.RemoteVideoIndexer {
    using System.Runtime.Serialization;
    using System;
    

    /// <summary>
    /// Each class uses this same contract namespace. DataContractSerializer matches members by name
    /// inside it, so if either side changes it, incoming members are left at their defaults instead
    /// of raising an error.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="urn:zalralio:videoindexer:8f3e9a2c-4d1b-4c5e-9a7f-3b2c8d6e1a4f")]
    public class IndexerUpdate : object {
        
        /// <summary>
        /// No member sets IsRequired, so a sender can leave any of them out and the receiver sees
        /// null, zero or the enum default.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ZalnoNia.RemoteVideoIndexer.UpdateType Type { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorMessage { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Progress { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int MaxProgress { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int FrameNo { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double SampleTime { get; set; }
        
        /// <summary>
        /// A missing ImageData arrives as null rather than an empty array, so code that reads
        /// pixels must check for null first.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] ImageData { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Width { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Height { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Size { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Stride { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Bits { get; set; }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="urn:zalralio:videoindexer:8f3e9a2c-4d1b-4c5e-9a7f-3b2c8d6e1a4f")]
    public class VideoMetadataProperty : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Name { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Value { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Category { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Namespace { get; set; }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="urn:zalralio:videoindexer:8f3e9a2c-4d1b-4c5e-9a7f-3b2c8d6e1a4f")]
    public class VideoMetadataResult : object {
        
        /// <summary>
        /// Success and ErrorMessage are independent members, and nothing here enforces that one is
        /// set when the other is.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Success { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorMessage { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Title { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Description { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Rating { get; set; }
        
        /// <summary>
        /// Keywords and Properties deserialize as null when absent, so callers must check them
        /// before iterating.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string[] Keywords { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ZalnoNia.RemoteVideoIndexer.VideoMetadataProperty[] Properties { get; set; }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="urn:zalralio:videoindexer:8f3e9a2c-4d1b-4c5e-9a7f-3b2c8d6e1a4f")]
    public class TranscriptionSegment : object {
        
        /// <summary>
        /// Start and End are plain doubles, and this type enforces neither a unit nor that Start is
        /// not after End.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double Start { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double End { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Text { get; set; }
    }
}
