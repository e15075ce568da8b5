/*
 * Serialization contract for one news message. Each public property is a data member serialized
 * under its own name, and message_id is the only numeric field.
 */
using System;
using System.Runtime.Serialization;

namespace ZalnoNia
{
    [DataContract]
    public class CNewsMessage
    {
        [DataMember]
        public String title { get; set; }
        [DataMember]
        public String desc { get; set; }
        [DataMember]
        public String button_text { get; set; }
        [DataMember]
        public String button_url { get; set; }
        [DataMember]
        public String image { get; set; }
        [DataMember]
        public Int32 message_id { get; set; }
        [DataMember]
        public String version { get; set; }
    }
}
