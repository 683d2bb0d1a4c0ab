/*
 * Popup window position and size stored for an account, with a status flag that stays out of JSON.
 */
using Newtonsoft.Json;
using System;

namespace FenvaRen.Core.MainCommon.API.Objects
{
    public class popupSettings
    {
        public int EPubPopupSettingId { get; set; }
        public int AccountId { get; set; }
        public int Top { get; set; }
        public int Left { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// JsonIgnore keeps this flag out of JSON, so it only exists locally.
        /// </summary>
        [JsonIgnore]
        public bool success { get; set; }


    }

}
