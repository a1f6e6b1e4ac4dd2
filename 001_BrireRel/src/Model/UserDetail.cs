namespace BrireRel.Model
{
    /// <summary>
    /// The user's profile as the server returns it on login and GetUserProfile and takes it in
    /// SaveUserProfile. Area, school, grade and class travel as names, school, grade and class also
    /// by id.
    /// </summary>
    public class UserDetail
    {
        public int UserId { get; set; }

        public string FullName { get; set; }

        public string StudentNo { get; set; }

        public string Gender { get; set; }

        public string PhoneNumber { get; set; }

        /// <summary>
        /// Server path of the photo, relative to SERVER_HOST.
        /// </summary>
        public string Avatar { get; set; }

        public string Province { get; set; }

        public string City { get; set; }

        public string District { get; set; }

        public string School { get; set; }

        public string SchoolId { get; set; }

        public string Grade { get; set; }

        public string GradeId { get; set; }

        public string Class { get; set; }

        public string ClassId { get; set; }

        /// <summary>
        /// An EnumUserStatus member name.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// The member's role in a class's detail: "Teacher" for its teachers.
        /// </summary>
        public string Role { get; set; }
    }
}
