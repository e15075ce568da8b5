/*
 * Data contract that serializes a keyword as its integer TagID plus a Name string.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace ZalnoNia
{
    [DataContract]
    public class Keyword
    {
        [DataMember]
        public int TagID { get; set; }
        [DataMember]
        public string Name { get; set; }

        public Keyword() {}
    }
}
