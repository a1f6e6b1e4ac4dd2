/*
 * Keeps the signed-in user's session cookie, profile, school and class data, two lists, a status,
 * a location and a homeroom flag as key-value pairs in the platform settings store reached through
 * CrossSettings.Current. Each property reads its key with GetValueOrDefault and the matching
 * default, and writes it with AddOrUpdateValue, so nothing is cached in the class and every get or
 * set goes straight to the store. ClearSettings uses the same setters to put most keys back to
 * their defaults. Callers can read and write any property in any order.
 */
namespace BrireRel.Helpers
{
    using Refractored.Xam.Settings;
    using Refractored.Xam.Settings.Abstractions;

  // ReSharper disable once InconsistentNaming
  /// <summary>
  /// This is the Settings static class that can be used in your Core solution or in any
  /// of your client applications. All settings are laid out the same exact way with getters
  /// and setters. 
  /// </summary>
  public static class Settings
  {
    /// <summary>
    /// Looked up again on every access rather than stored in a field, so this class has no state of
    /// its own and each property always works against whatever store CrossSettings.Current returns
    /// at that moment.
    /// </summary>
    private static ISettings AppSettings
    {
      get
      {
        return CrossSettings.Current;
      }
    }

    #region Setting Constants

    /// <summary>
    /// Each key string is the name the value is saved under; changing one leaves the earlier saved
    /// value unread, and the getter returns its default until the property is set again.
    /// </summary>
    private const string ApplicationCookieKey = "cookie_key";
    /// <summary>
    /// Each default is what the getter returns when the key has never been written, so an empty
    /// string here cannot be told apart from a value that was saved as empty.
    /// </summary>
    private static readonly string CookieDefault = string.Empty;

    private const string UserIdKey = "user_id";
    /// <summary>
    /// 0 is both the value before anything is saved and the value ClearSettings writes, so reading
    /// 0 gives the same result in both cases.
    /// </summary>
    private static readonly int UserIdDefault = 0;

    private const string UserNameKey = "user_name";
    private static readonly string UserNameDefault = string.Empty;

    private const string UserAvatarKey = "user_avatar";
    private static readonly string UserAvatarDefault = string.Empty;

    private const string UserProvinceKey = "user_province";
    private static readonly string UserProvinceDefault = string.Empty;

    private const string UserCityKey = "user_city";
    private static readonly string UserCityDefault = string.Empty;

    private const string UserDistrictKey = "user_district";
    private static readonly string UserDistrictDefault = string.Empty;

    private const string UserFullnameKey = "user_fullname";
    private static readonly string UserFullnameDefault = string.Empty;

    private const string UserStudentNumberKey = "user_studentno";
    private static readonly string UserStudentNumberDefault = string.Empty;

    private const string UserGenderKey = "user_gender";
    private static readonly string UserGenderDefault = string.Empty;

    private const string UserSchoolKey = "user_school";
    private static readonly string UserSchoolDefault = string.Empty;

    private const string UserSchoolIdKey = "user_schoolId";
    /// <summary>
    /// The school, grade and class ids are kept as strings, unlike the user id, which is an int.
    /// </summary>
    private static readonly string UserSchoolIdDefault = string.Empty;

    private const string UserGradeKey = "user_grade";
    private static readonly string UserGradeDefault = string.Empty;

    private const string UserGradeIdKey = "user_gradeId";
    private static readonly string UserGradeIdDefault = string.Empty;

    private const string UserClassKey = "user_class";
    private static readonly string UserClassDefault = string.Empty;

    private const string UserClassIdKey = "user_classId";
    private static readonly string UserClassIdDefault = string.Empty;

    private const string UserPhoneKey = "user_phone";
    private static readonly string UserPhoneDefault = string.Empty;

    private const string SubjectListKey = "subject_list";
    /// <summary>
    /// The subject and knowledge lists are each stored as one string; how a list is packed into it
    /// is left to the callers that set and read it.
    /// </summary>
    private static readonly string SubjectListDefault = string.Empty;

    private const string KnowledgeListKey = "knowledge_list";
    private static readonly string KnowledgeListDefault = string.Empty;

    private const string UserStatusKey = "user_status";
    private static readonly string UserStatusDefault = string.Empty;

    private const string UserLocationLonKey = "user_location_lon";
    /// <summary>
    /// Longitude and the value under the "lan" key both default to 0, so a missing location reads
    /// as the point 0, 0.
    /// </summary>
    private static readonly double UserLocationLonDefault = 0;

    private const string UserLocationLanKey = "user_location_lan";
    private static readonly double UserLocationLanDefault = 0;

    private const string UserAliasKey = "user_alias";
    private static readonly string UserAliasKeyDefault = string.Empty;

    private const string UserIsBzrKey = "user_is_bzr";
    /// <summary>
    /// A user without this key saved reads as false.
    /// </summary>
    private static readonly bool UserIsBzrDefault = false;
    #endregion

    /// <summary>
    /// The type of the default passed in fixes the type returned, here string; the setter writes
    /// the new value to the store immediately.
    /// </summary>
    public static string ApplicationCookieSettings
    {
        get { return AppSettings.GetValueOrDefault(ApplicationCookieKey, CookieDefault); }
        set { AppSettings.AddOrUpdateValue(ApplicationCookieKey, value); }
    }

    public static int UserIDSettings
    {
        // Read as an int, the only int setting in this class; with nothing saved it returns 0.
        get { return AppSettings.GetValueOrDefault(UserIdKey, UserIdDefault); }
        set { AppSettings.AddOrUpdateValue(UserIdKey, value); }
    }

    public static string UserNameSettings
    {
        get { return AppSettings.GetValueOrDefault(UserNameKey, UserNameDefault); }
        set { AppSettings.AddOrUpdateValue(UserNameKey, value); }
    }

    public static string UserAvatarSettings
    {
        get { return AppSettings.GetValueOrDefault(UserAvatarKey, UserAvatarDefault); }
        set { AppSettings.AddOrUpdateValue(UserAvatarKey, value); }
    }

    public static string UserProvinceSettings
    {
        get { return AppSettings.GetValueOrDefault(UserProvinceKey, UserProvinceDefault); }
        set { AppSettings.AddOrUpdateValue(UserProvinceKey, value); }
    }

    public static string UserCitySettings
    {
        get { return AppSettings.GetValueOrDefault(UserCityKey, UserCityDefault); }
        set { AppSettings.AddOrUpdateValue(UserCityKey, value); }
    }

    public static string UserDistrictSettings
    {
        get { return AppSettings.GetValueOrDefault(UserDistrictKey, UserDistrictDefault); }
        set { AppSettings.AddOrUpdateValue(UserDistrictKey, value); }
    }

    public static string UserFullnameSettings
    {
        get { return AppSettings.GetValueOrDefault(UserFullnameKey, UserFullnameDefault); }
        set { AppSettings.AddOrUpdateValue(UserFullnameKey, value); }
    }

    public static string UserGenderSettings
    {
        get { return AppSettings.GetValueOrDefault(UserGenderKey, UserGenderDefault); }
        set { AppSettings.AddOrUpdateValue(UserGenderKey, value); }
    }

    public static string UserSchoolSettings
    {
        get { return AppSettings.GetValueOrDefault(UserSchoolKey, UserSchoolDefault); }
        set { AppSettings.AddOrUpdateValue(UserSchoolKey, value); }
    }

    public static string UserSchoolIdSettings
    {
        // These school, grade and class pairs hold both a display value and an id under separate
        // keys; ClearSettings empties all six together.
        get { return AppSettings.GetValueOrDefault(UserSchoolIdKey, UserSchoolIdDefault); }
        set { AppSettings.AddOrUpdateValue(UserSchoolIdKey, value); }
    }


    public static string UserGradeSettings
    {
        get { return AppSettings.GetValueOrDefault(UserGradeKey, UserGradeDefault); }
        set { AppSettings.AddOrUpdateValue(UserGradeKey, value); }
    }

    public static string UserGradeIdSettings
    {
        get { return AppSettings.GetValueOrDefault(UserGradeIdKey, UserGradeIdDefault); }
        set { AppSettings.AddOrUpdateValue(UserGradeIdKey, value); }
    }

    public static string UserClassSettings
    {
        get { return AppSettings.GetValueOrDefault(UserClassKey, UserClassDefault); }
        set { AppSettings.AddOrUpdateValue(UserClassKey, value); }
    }

    public static string UserClassIdSettings
    {
        get { return AppSettings.GetValueOrDefault(UserClassIdKey, UserClassIdDefault); }
        set { AppSettings.AddOrUpdateValue(UserClassIdKey, value); }
    }

    public static string UserPhoneSettings
    {
        get { return AppSettings.GetValueOrDefault(UserPhoneKey, UserPhoneDefault); }
        set { AppSettings.AddOrUpdateValue(UserPhoneKey, value); }
    }

    public static string UserStudentNumberSettings
    {
        // The student number is kept as a string, so any leading zeros in what is stored come back
        // unchanged.
        get { return AppSettings.GetValueOrDefault(UserStudentNumberKey, UserStudentNumberDefault); }
        set { AppSettings.AddOrUpdateValue(UserStudentNumberKey, value); }
    }

    public static string SubjectListSettings
    {
        // Returns the whole stored string as it was saved; an empty string means nothing was
        // stored or it was cleared.
        get { return AppSettings.GetValueOrDefault(SubjectListKey, SubjectListDefault); }
        set { AppSettings.AddOrUpdateValue(SubjectListKey, value); }
    }

    public static string KnowledgeListSettings
    {
        get { return AppSettings.GetValueOrDefault(KnowledgeListKey, KnowledgeListDefault); }
        set { AppSettings.AddOrUpdateValue(KnowledgeListKey, value); }
    }

    public static string UserStatusSettings
    {
        get { return AppSettings.GetValueOrDefault(UserStatusKey, UserStatusDefault); }
        set { AppSettings.AddOrUpdateValue(UserStatusKey, value); }
    }

    public static double UserLocationLonSettings
    {
        // Read and written as a double; with nothing saved it returns 0.
        get { return AppSettings.GetValueOrDefault(UserLocationLonKey, UserLocationLonDefault); }
        set { AppSettings.AddOrUpdateValue(UserLocationLonKey, value); }
    }

    public static double UserLocationLanSettings
    {
        get { return AppSettings.GetValueOrDefault(UserLocationLanKey, UserLocationLanDefault); }
        set { AppSettings.AddOrUpdateValue(UserLocationLanKey, value); }
    }

    public static string UserAliasSettings
    {
        get { return AppSettings.GetValueOrDefault(UserAliasKey, UserAliasKeyDefault); }
        set { AppSettings.AddOrUpdateValue(UserAliasKey, value); }
    }

    /// <summary>
    /// True when the user is the homeroom teacher (班主任) of his class, who decides on the
    /// requests to join it.
    /// </summary>
    public static bool UserIsBzrSettings
    {
        // Read and written as a bool, like the other properties, straight from the store on each
        // access.
        get { return AppSettings.GetValueOrDefault(UserIsBzrKey, UserIsBzrDefault); }
        set { AppSettings.AddOrUpdateValue(UserIsBzrKey, value); }
    }


    /// <summary>
    /// Resets the signed-in state: the id goes to 0, and the cookie and the profile, school, grade,
    /// class and list fields go to empty, the homeroom flag to false. The user name, phone, alias
    /// and both location values are not touched, so they outlast this call.
    /// </summary>
    public static void ClearSettings()
    {
        // Each assignment is a separate write to the store; the value written matches that
        // property's default, so after this call a getter returns the same as on a store that
        // never held the key.
        UserIDSettings = 0;
        UserAvatarSettings = string.Empty;
        UserFullnameSettings = string.Empty;
        UserGenderSettings = string.Empty;
        UserProvinceSettings = string.Empty;
        UserCitySettings = string.Empty;
        UserDistrictSettings = string.Empty;
        UserGradeSettings = string.Empty;
        UserGradeIdSettings = string.Empty;
        UserClassSettings = string.Empty;
        UserClassIdSettings = string.Empty;
        UserSchoolSettings = string.Empty;
        UserSchoolIdSettings = string.Empty;
        // The cookie is reset in the same pass as the profile fields, so no cookie string from the
        // earlier session remains in the store.
        ApplicationCookieSettings = string.Empty;
        SubjectListSettings = string.Empty;
        KnowledgeListSettings = string.Empty;
        UserStudentNumberSettings = string.Empty;
        UserStatusSettings = string.Empty;
        // Set to false, which matches UserIsBzrDefault, so a later read gives the same result as
        // for a user who never had the flag saved.
        UserIsBzrSettings = false;
    }
}
}
