/*
 * Data contract that serializes an actor tag as its integer TagID plus a Name string.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace ZalnoNia
{
    [DataContract]
    public class ActorTag
    {
        [DataMember]
        public int TagID { get; set; }
        [DataMember]
        public string Name { get; set; }

        public ActorTag() {}
    }
}
