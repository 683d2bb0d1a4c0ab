/*
 * Book category for DataContractSerializer. Members with EmitDefaultValue set to false are left
 * out of the output when they are null.
 */
using System.Runtime.Serialization;

namespace FenvaRen.Core.MainCommon.API.Objects
{
    [DataContract]
    public class category
    {
        /// <summary>
        /// EmitDefaultValue is not set here, so id is always written, even when it is 0.
        /// </summary>
        [DataMember(Name = "id")]
        public int id { get; set; }

        [DataMember(Name = "name", EmitDefaultValue = false)]
        public string name { get; set; }

        [DataMember(Name = "image", EmitDefaultValue = false)]
        public string image { get; set; }

        [DataMember(Name = "image2", EmitDefaultValue = false)]
        public string image2 { get; set; }

        [DataMember(Name = "color", EmitDefaultValue = false)]
        public string color { get; set; }
    }
}
