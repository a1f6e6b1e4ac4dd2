using System;

namespace BrireRel.Model
{
    /// <summary>
    /// Plain account model. Its fields are serialized by Newtonsoft.Json under the names given in
    /// the JsonProperty attributes.
    /// </summary>
    public class User : ModelBase
    {
        public User() { }

        /// <summary>
        /// user Id
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "UserId")]
        public int UserId { get; set; }

        /// <summary>
        /// Type and Role carry no JsonProperty attribute, so Newtonsoft.Json uses their member
        /// names.
        /// </summary>
        private string type = String.Empty;

        /// <summary>
        /// type Teacher or Student
        /// </summary>
        public string Type
        {
            // A null or empty type reads back as "Student", so an unset Type also serializes as
            // "Student".
            get { return String.IsNullOrEmpty(type) ? "Student" : type; }
            set { type = value; }
        }

        /// <summary>
        /// account name
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "AccountName")]
        public string AccountName { get; set; }

        /// <summary>
        /// password
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "Password")]
        public string Password { get; set; }

        /// <summary>
        /// password confirmation
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "ConfirmPassword")]
        public string ConfirmPassword { get; set; }

        /// <summary>
        /// user email
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "Email")]
        public string Email { get; set; }

        /// <summary>
        /// remember me
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "RememberMe")]
        public bool RememberMe { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "PhoneNumber")]
        public string PhoneNumber { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "Code")]
        public string Code { get; set; }

        public string Role { get; set; }
    }
}
