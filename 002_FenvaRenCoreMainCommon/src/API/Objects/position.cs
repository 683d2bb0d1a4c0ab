/*
 * Describes one positioned record (book, chapter, character range, note, color, selection HTML)
 * for two serializers. The DataContract serializer writes each DataMember name. Json.NET uses a
 * JsonProperty name where one is given and skips JsonIgnore members. So one property can appear
 * under different keys depending on the writer, such as account_ID versus AccountId. Optional
 * members are left out of the output when they hold their default value.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace FenvaRen.Core.MainCommon.API.Objects {
    [DataContract]
    public class position {
        [DataMember(Name = "id")]
        public int id { get; set; }

        [DataMember(Name = "syncGuid")]
        public Guid syncGuid { get; set; }

        /// <summary>
        /// Nullable, so a missing group is written as null rather than as an empty Guid.
        /// </summary>
        [DataMember(Name = "groupId")]
        public Guid? groupId { get; set; }

        /// <summary>
        /// DataContract output names this account_ID and Json.NET output names it AccountId, so
        /// readers of each format must use the matching key.
        /// </summary>
        [JsonProperty(PropertyName = "AccountId")]
        [DataMember(Name = "account_ID")]
        public int accountID { get; set; }

        [DataMember(Name = "bookID")]
        public int bookID { get; set; }

        /// <summary>
        /// Left out of Json.NET output but still written by the DataContract serializer.
        /// </summary>
        [JsonIgnore]
        [DataMember(Name = "bookName")]
        public string bookName { get; set; }

        /// <summary>
        /// With EmitDefaultValue false, this key is left out entirely when the string is null.
        /// </summary>
        [DataMember(Name = "version", IsRequired = false, EmitDefaultValue = false)]
        public string version { get; set; }

        [DataMember(Name = "content", IsRequired = false, EmitDefaultValue = false)]
        public string content { get; set; }

        [DataMember(Name = "chapter", IsRequired = false, EmitDefaultValue = false)]
        public string chapter { get; set; }

        [DataMember(Name = "chapterId", IsRequired = false, EmitDefaultValue = false)]
        public string chapterId { get; set; }

        [DataMember(Name = "section", IsRequired = false, EmitDefaultValue = false)]
        public string section { get; set; }

        [DataMember(Name = "subSection1", IsRequired = false, EmitDefaultValue = false)]
        public string subSection1 { get; set; }

        [DataMember(Name = "subSection2", IsRequired = false, EmitDefaultValue = false)]
        public string subSection2 { get; set; }

        /// <summary>
        /// Nullable, so an unset range start is left out, while a real 0 is still written because
        /// only null counts as the default.
        /// </summary>
        [JsonProperty(PropertyName = "CharIndexStart")]
        [DataMember(Name = "startIndex", IsRequired = false, EmitDefaultValue = false)]
        public int? startIndex { get; set; }

        [JsonProperty(PropertyName = "CharIndexEnd")]
        [DataMember(Name = "endIndex", IsRequired = false, EmitDefaultValue = false)]
        public int? endIndex { get; set; }

        [DataMember(Name = "note", IsRequired = false, EmitDefaultValue = false)]
        public string note { get; set; }

        [DataMember(Name = "color", IsRequired = false, EmitDefaultValue = false)]
        public string color { get; set; }

        [DataMember(Name = "type", IsRequired = false, EmitDefaultValue = false)]
        public int? type { get; set; }

        [DataMember(Name = "actionType", IsRequired = false, EmitDefaultValue = false)]
        public int? actionType { get; set; }

        [DataMember(Name = "textLength", IsRequired = false, EmitDefaultValue = false)]
        public int? textLength { get; set; }

        [DataMember(Name = "selectionOuterHtml", IsRequired = false, EmitDefaultValue = false)]
        public string selectionOuterHtml { get; set; }

        [DataMember(Name = "selectionInnerHtml", IsRequired = false, EmitDefaultValue = false)]
        public string selectionInnerHtml { get; set; }

        /// <summary>
        /// Non-nullable, so an unset DateTime (DateTime.MinValue) is dropped from DataContract
        /// output under EmitDefaultValue false.
        /// </summary>
        [JsonProperty(PropertyName = "Timestamp")]
        [DataMember(Name = "timestamp", IsRequired = false, EmitDefaultValue = false)]
        public DateTime timestamp { get; set; }

        /// <summary>
        /// Like bookName, this is left out of Json.NET output only.
        /// </summary>
        [JsonIgnore]
        [DataMember(Name = "contentToUpdate", IsRequired = false, EmitDefaultValue = false)]
        public string contentToUpdate { get; set; }

        /// <summary>
        /// Required, so the DataContract serializer writes false as well as true.
        /// </summary>
        [JsonProperty(PropertyName = "SyncIsRemoved")]
        [DataMember(Name = "syncIsRemoved", IsRequired = true)]
        public bool syncIsRemoved { get; set; }

        [DataMember(Name = "selectionParentOuterHtml", IsRequired = false, EmitDefaultValue = false)]
        public string selectionParentOuterHtml { get; set; }
    }
}
