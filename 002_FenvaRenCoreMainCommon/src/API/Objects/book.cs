/*
 * Book record exchanged with the server, marked up for both DataContractSerializer and Json.NET.
 * Because the class has DataContract, both serializers handle only the members that carry
 * DataMember or JsonProperty. The display fields at the end lack those attributes, so they are
 * never sent or received. Several members are given wire names that differ from their C# names.
 */
using FenvaRen.Core.MainCommon.Utilities;
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace FenvaRen.Core.MainCommon.API.Objects
{
    /// <summary>
    /// DataContract makes serialization opt-in, for DataContractSerializer and also for Json.NET,
    /// which honours this attribute.
    /// </summary>
    [DataContract]
    public class book
    {
        [DataMember(Name = "title")]
        public string title { get; set; }

        [DataMember(Name = "url")]
        public string url { get; set; }

        [DataMember(Name = "description")]
        public string description { get; set; }

        [DataMember(Name = "bookIdentifier")]
        public string bookIdentifier { get; set; }

        [DataMember(Name = "cover")]
        public string cover { get; set; }

        [DataMember(Name = "locked")]
        public bool locked { get; set; }

        /// <summary>
        /// The wire name is "new"; the C# name cannot be the keyword new.
        /// </summary>
        [DataMember(Name = "new")]
        public bool isNew { get; set; }

        [DataMember(Name = "featured")]
        public bool featured { get; set; }

        [DataMember(Name = "date")]
        public DateTime date { get; set; }

        /// <summary>
        /// Populates only after synchronization. Otherwise, it's empty.
        /// </summary>
        [DataMember(Name = "categories")]
        public category[] categories { get; set; }

        /// <summary>
        /// The two serializers give this property different names: Json.NET lets JsonProperty win
        /// and writes "ProductId", while DataContractSerializer writes "bookID".
        /// </summary>
        [JsonProperty("ProductId")]
        [DataMember(Name = "bookID")]
        public int id { get; set; }

        /// <summary>
        /// This is separate from id and nullable, so a payload without "booksBookID" leaves it
        /// null.
        /// </summary>
        [DataMember(Name = "booksBookID")]
        public int? bookId { get; set; }

        [DataMember(Name = "version")]
        public string version { get; set; }

        [DataMember(Name = "bookVersion")]
        public string bookVersion { get; set; }

        [DataMember(Name = "publisher")]
        public string publisher { get; set; }

        [DataMember(Name = "author")]
        public string author { get; set; }

        [DataMember(Name = "tableOfContentHTML")]
        public string tableOfContentHTML { get; set; }

        [DataMember(Name = "tableOfContentEpub30File")]
        public string tableOfContentEpub30File { get; set; }

        [DataMember(Name = "contentOpfPath")]
        public string contentOpfPath { get; set; }

        [DataMember(Name = "spineContent")]
        public string spineContent { get; set; }

        [DataMember(Name = "manifestElementContent")]
        public string manifestElementContent { get; set; }

        [DataMember(Name = "parent")]
        public string parent { get; set; }

        [DataMember(Name = "isInMyBooks")]
        public bool isInMyBooks { get; set; }

        /// <summary>
        /// These three members use snake_case wire names; a null start or end date is kept as null.
        /// </summary>
        [DataMember(Name = "account_code_id")]
        public int? accountCodeId { get; set; }

        [DataMember(Name = "account_code_start_date")]
        public DateTime? accountCodeStartDate { get; set; }

        [DataMember(Name = "account_code_end_date")]
        public DateTime? accountCodeEndDate { get; set; }

        [DataMember(Name = "datePurchased")]
        public DateTime? datePurchased { get; set; }

        [DataMember(Name = "lastHistoryActivityDate")]
        public DateTime? lastHistoryActivityDate { get; set; }




        // Computed fields

        public string Action { get; set; }

        /// <summary>
        /// Like Action above, this property and the ones after it, down to Status, have no
        /// DataMember, so neither serializer reads or writes them. They must be set in code after
        /// loading.
        /// </summary>
        public int ActionId { get; set; }

        public bool IsLast { get; set; }

        public bool IsOpen { get; set; }

        public string LastPageRead { get; set; }

        public DateTime? DateLastRead { get; set; }

        public bool IsDownloaded { get; set; }

        public bool IsExpired { get; set; }

        public bool IsExpired_Or_IsStartDateInTheFuture { get; set; } // Meaning is
        // it expired, or has a start date in the future. 

        public bool ShowRenewAccessButton { get; set; }

        /// <summary>
        /// This is not nullable, so a value that is never set reads as DateTime.MinValue, unlike
        /// the nullable date members above.
        /// </summary>
        public DateTime DateExpired { get; set; }

        public int DaysRemaining { get; set; }

        public string DaysRemainingMessage { get; set; }

        public int Status { get; set; }

        /// <summary>
        /// Size of the EPub file (in Bytes)
        /// </summary>
        [DataMember(Name = "fileSize")]
        public long? fileSize { get; set; }
    }
}
