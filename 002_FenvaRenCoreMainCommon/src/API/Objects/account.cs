/*
 * User account that ASP.NET Identity can use through IUser<int>, with its profile and display
 * settings, serialized with Json.NET. Several members get JSON names that differ from their C#
 * names. UserName, Policy, ApiKey, PasswordHash and SecurityStamp are marked JsonIgnore, so they
 * are neither written to nor read from JSON. All other public properties use their C# names.
 */
using Microsoft.AspNet.Identity;
using Newtonsoft.Json;
using System;

namespace FenvaRen.Core.MainCommon.API.Objects
{
    /// <summary>
    /// JsonObject uses opt-out mode: every public property is serialized unless it is marked
    /// JsonIgnore.
    /// </summary>
    [JsonObject]
    public class account : IUser<int>
    {
        private int _id;
        private string _userName;
        private string _email;
        private bool _policy;
        private string _apiKey;
        private string _password;
        private DateTime _lastAccess;
        private string _givenName;
        private string _surname;
        private int? _fontSize;
        private string _fontColor;
        private string _backgroundColor;
        private byte? _pageView;
        private string _passwordHash;
        private string _securityStamp;
        private DateTime _timestamp;


        /// <summary>
        /// This is the key that IUser&lt;int&gt; requires; in JSON it appears as "AccountId" and
        /// not "Id".
        /// </summary>
        [JsonProperty("AccountId")]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// IUser requires this property. JsonIgnore means a JSON payload can neither read nor set
        /// it.
        /// </summary>
        [JsonIgnore]
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        /// <summary>
        /// Kept out of JSON in both directions, so it has to be set in code.
        /// </summary>
        [JsonIgnore]
        public bool Policy
        {
            get { return _policy; }
            set { _policy = value; }
        }

        /// <summary>
        /// Kept out of JSON in both directions, so a JSON payload cannot set it.
        /// </summary>
        [JsonIgnore]
        public string ApiKey
        {
            get { return _apiKey; }
            set { _apiKey = value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public DateTime LastAccess
        {
            get { return _lastAccess; }
            set { _lastAccess = value; }
        }

        /// <summary>
        /// In JSON this is "FirstName", and Surname below is "LastName".
        /// </summary>
        [JsonProperty("FirstName")]
        public string GivenName
        {
            get { return _givenName; }
            set { _givenName = value; }
        }

        [JsonProperty("LastName")]
        public string Surname
        {
            get { return _surname; }
            set { _surname = value; }
        }

        /// <summary>
        /// The display settings are nullable, so null is a separate state from 0 or an empty value.
        /// </summary>
        public int? FontSize
        {
            get { return _fontSize; }
            set { _fontSize = value; }
        }

        public string FontColor
        {
            get { return _fontColor; }
            set { _fontColor = value; }
        }

        public string BackgroundColor
        {
            get { return _backgroundColor; }
            set { _backgroundColor = value; }
        }

        public byte? PageView
        {
            get { return _pageView; }
            set { _pageView = value; }
        }

        /// <summary>
        /// Credential material: never written to or read from JSON.
        /// </summary>
        [JsonIgnore]
        public string PasswordHash
        {
            get
            {
                return _passwordHash;
            }
            set
            {
                _passwordHash = value;
            }
        }
        /// <summary>
        /// Kept out of JSON in the same way as PasswordHash.
        /// </summary>
        [JsonIgnore]
        public string SecurityStamp
        {
            get
            {
                return _securityStamp;
            }
            set
            {
                _securityStamp = value;
            }
        }

        /// <summary>
        /// This is not nullable, so a value that is never set reads as DateTime.MinValue.
        /// </summary>
        public DateTime Timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }

    }
}
