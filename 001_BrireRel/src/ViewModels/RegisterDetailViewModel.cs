/*
 * Holds the profile the editor pages change, and saves it. The constructor copies the stored
 * profile out of Settings and subscribes to the editors' messages; each handler writes through the
 * properties or through SetArea, SetSchool and SetGrade, which clear the fields below the one that
 * changed. SaveUserDetail runs IsValid, posts a UserDetail built from the properties plus the user
 * id and phone from Settings, and writes the fields back to Settings only after the post succeeds.
 * UploadAvatar stands apart: it stores the new photo URL in Settings at once.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using Xamarin.Forms;
using Toasts.Forms.Plugin.Abstractions;
using BrireRel.Helpers;
using BrireRel.Model;
using BrireRel.Pages;
using BrireRel.Repository.Abstract;

namespace BrireRel.ViewModels
{
    /// <summary>
    /// The profile being edited: starts from Settings, takes the editors' choices (they send
    /// before they pop, so it subscribes at once, with the senders' exact types) and saves them.
    /// Changing the school clears grade and class; changing the grade clears the class.
    /// </summary>
    public class RegisterDetailViewModel : ViewModelBase
    {
        private IRegisterService _service;
        private IFilterService _service_filter;
        private IImageService _service_image;

        public static string GenderPropertyName = "Gender";
        public static string AreaPropertyName = "Area";
        public static string SchoolPropertyName = "School";
        public static string GradePropertyName = "Grade";
        public static string ClassPropertyName = "Class";
        public static string AvatarPropertyName = "Avatar";

        public RegisterDetailViewModel()
        {
            using (AppContainer.Container.BeginLifetimeScope())
            {
                _service = AppContainer.Container.Resolve<IRegisterService>();
                _service_filter = AppContainer.Container.Resolve<IFilterService>();
                _service_image = AppContainer.Container.Resolve<IImageService>();
            }

            FullName = Settings.UserFullnameSettings;
            StudentNo = Settings.UserStudentNumberSettings;
            Gender = Settings.UserGenderSettings;
            // SetArea must come before the school, grade and class lines: with everything still
            // null, any non-null stored province differs from Province, so SetArea calls
            // SetSchool("", ""), whose "" differs from the null SchoolId and clears grade and
            // class too; the next lines then put the stored values back.
            SetArea(Settings.UserProvinceSettings, Settings.UserCitySettings, Settings.UserDistrictSettings);
            School = Settings.UserSchoolSettings;
            SchoolId = Settings.UserSchoolIdSettings;
            Grade = Settings.UserGradeSettings;
            GradeId = Settings.UserGradeIdSettings;
            Class = Settings.UserClassSettings;
            ClassId = Settings.UserClassIdSettings;
            Avatar = Settings.UserAvatarSettings;

            // Each handler fires only for this key from a sender of the named type; the name
            // editor must send at least two strings, full name then student number.
            MessagingCenter.Subscribe<EditRegisterNameDetailPage, string[]>(this, ConstantValue.MSG_EDIT_NAME, (sender, arg) =>
            {
                FullName = arg[0];
                StudentNo = arg[1];
            });
            MessagingCenter.Subscribe<EditRegisterGenderDetailPage, string>(this, ConstantValue.MSG_EDIT_GENDER, (sender, arg) => Gender = arg);
            // The GPS picker and the city page send under the same key, so each sender type needs
            // its own subscription; both pass province, city and district in that order.
            MessagingCenter.Subscribe<RegisterDetailProvinceViewModel, string[]>(this, ConstantValue.MSG_GPS_RETURN_LOCATION, (sender, arg) => SetArea(arg[0], arg[1], arg[2]));
            MessagingCenter.Subscribe<EditRegisterCityDetailPage, string[]>(this, ConstantValue.MSG_GPS_RETURN_LOCATION, (sender, arg) => SetArea(arg[0], arg[1], arg[2]));
            // School and grade messages carry the name first and the id second, and go through the
            // setters that clear what lies below.
            MessagingCenter.Subscribe<EditRegisterSchoolDetailPage, string[]>(this, ConstantValue.MSG_EDIT_SCHOOL, (sender, arg) => SetSchool(arg[0], arg[1]));
            MessagingCenter.Subscribe<EditRegisterGradeDetailPage, string[]>(this, ConstantValue.MSG_EDIT_GRADE, (sender, arg) => SetGrade(arg[0], arg[1]));
            // The class is the last level, so it is set directly with nothing to clear.
            MessagingCenter.Subscribe<EditRegisterClassDetailPage, string[]>(this, ConstantValue.MSG_EDIT_CLASS, (sender, arg) =>
            {
                Class = arg[0];
                ClassId = arg[1];
            });
        }

        #region Properties

        string fullName;
        public string FullName
        {
            get { return fullName; }
            // Setters notify only on a real change, so an unchanged value sent again leaves bound
            // views alone.
            set { if (fullName != value) { fullName = value; OnPropertyChanged(); } }
        }

        string studentNo;
        public string StudentNo
        {
            get { return studentNo; }
            set { if (studentNo != value) { studentNo = value; OnPropertyChanged(); } }
        }

        string gender;
        public string Gender
        {
            get { return gender; }
            set { if (gender != value) { gender = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// Only SetArea writes these three, so they change together and Area gets one notification
        /// per change.
        /// </summary>
        public string Province { get; private set; }
        public string City { get; private set; }
        public string District { get; private set; }

        /// <summary>
        /// Province, city and district as one line, e.g. "广东省 深圳市 南山区".
        /// </summary>
        public string Area
        {
            // string.Join takes null as empty and Trim drops the spaces at either end, e.g. all
            // three null give "" and only a province "A" gives "A"; a missing middle part still
            // leaves two spaces inside.
            get { return string.Join(" ", Province, City, District).Trim(); }
        }

        string school;
        public string School
        {
            get { return school; }
            set { if (school != value) { school = value; OnPropertyChanged(); } }
        }

        public string SchoolId { get; set; }

        string grade;
        public string Grade
        {
            get { return grade; }
            set { if (grade != value) { grade = value; OnPropertyChanged(); } }
        }

        public string GradeId { get; set; }

        string className;
        public string Class
        {
            get { return className; }
            set { if (className != value) { className = value; OnPropertyChanged(); } }
        }

        public string ClassId { get; set; }

        string avatar;
        /// <summary>
        /// The photo's full URL, empty when there is none.
        /// </summary>
        public string Avatar
        {
            get { return avatar; }
            set { if (avatar != value) { avatar = value; OnPropertyChanged(); } }
        }

        IEnumerable<Gender> genders;
        /// <summary>
        /// The choices the gender editor shows; null until LoadGenders has run.
        /// </summary>
        public IEnumerable<Gender> Genders
        {
            get { return genders; }
            set { if (genders != value) { genders = value; OnPropertyChanged(); } }
        }

        #endregion

        private void SetArea(string province, string city, string district)
        {
            // Any difference in the three parts drops the school and, through SetSchool, grade and
            // class; the same area sent again keeps them.
            if (province != Province || city != City || district != District)
            {
                SetSchool(string.Empty, string.Empty);
            }
            Province = province;
            City = city;
            District = district;
            OnPropertyChanged(AreaPropertyName);
        }

        private void SetSchool(string name, string id)
        {
            // Compared by id, not name: picking the same school again keeps grade and class, while
            // a new id clears them before the new name is stored.
            if (id != SchoolId)
            {
                SetGrade(string.Empty, string.Empty);
            }
            School = name;
            SchoolId = id;
        }

        private void SetGrade(string name, string id)
        {
            if (id != GradeId)
            {
                // A new grade id leaves the class empty, name and id, until the class editor sends
                // again.
                Class = string.Empty;
                ClassId = string.Empty;
            }
            Grade = name;
            GradeId = id;
        }

        public async Task LoadGenders()
        {
            var items = await LoadListAsync(() => _service_filter.Genders());
            // When no list comes back, Genders keeps its previous value.
            if (items != null)
                Genders = items;
        }

        /// <summary>
        /// Uploads a new photo and keeps its full URL. False when the upload failed.
        /// </summary>
        public async Task<bool> UploadAvatar(byte[] data)
        {
            var response = await CallAsync(() => _service_image.UploadImage(data));
            // A null response means the upload failed; the photo shown stays as it was.
            if (response == null)
                return false;
            // A reply starting with http or https, in any case, is kept whole; anything else is
            // taken as a path on SERVER_HOST, e.g. "a.jpg" becomes SERVER_HOST + "a.jpg".
            var url = response.Value.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? response.Value : ConstantValue.SERVER_HOST + response.Value;
            // Stored at once, so the new photo stays even if the profile itself is never saved.
            Settings.UserAvatarSettings = url;
            Avatar = url;
            return true;
        }

        /// <summary>
        /// Checks every field in order (the first empty one is reported), saves the profile and,
        /// once the server took it, writes it to Settings. True on success.
        /// </summary>
        public async Task<bool> SaveUserDetail()
        {
            // IsValid shows its own toast, so a false here needs no further message.
            if (!await IsValid())
                return false;

            // User id and phone number are not edited here; they are sent as Settings holds them.
            var detail = new UserDetail
            {
                UserId = Settings.UserIDSettings,
                FullName = FullName,
                StudentNo = StudentNo,
                Gender = Gender,
                PhoneNumber = Settings.UserPhoneSettings,
                Province = Province,
                City = City,
                District = District,
                School = School,
                SchoolId = SchoolId,
                Grade = Grade,
                GradeId = GradeId,
                Class = Class,
                ClassId = ClassId
            };
            // On a failed post nothing below runs, so Settings keeps the last saved profile.
            if (await CallAsync(() => _service.PostUserDetail(detail)) == null)
                return false;

            Settings.UserFullnameSettings = FullName;
            // IsValid never checks StudentNo, so a null one is stored as empty.
            Settings.UserStudentNumberSettings = StudentNo ?? string.Empty;
            Settings.UserGenderSettings = Gender;
            Settings.UserProvinceSettings = Province;
            Settings.UserCitySettings = City;
            Settings.UserDistrictSettings = District;
            Settings.UserSchoolSettings = School;
            Settings.UserSchoolIdSettings = SchoolId;
            Settings.UserGradeSettings = Grade;
            Settings.UserGradeIdSettings = GradeId;
            Settings.UserClassSettings = Class;
            Settings.UserClassIdSettings = ClassId;
            return true;
        }

        private async Task<bool> IsValid()
        {
            string error = null;
            // School, grade and class are checked by id, so a name whose id is empty still fails;
            // e.g. an empty Gender with an empty Province reports only the gender.
            if (string.IsNullOrEmpty(FullName))
                error = ConstantValue.ALERT_ERROR_ENTER_STUDENT_NAME;
            else if (string.IsNullOrEmpty(Gender))
                error = ConstantValue.ALERT_ERROR_ENTER_GENDER;
            else if (string.IsNullOrEmpty(Province) || string.IsNullOrEmpty(City) || string.IsNullOrEmpty(District))
                error = ConstantValue.ALERT_ERROR_ENTER_AREA;
            else if (string.IsNullOrEmpty(SchoolId))
                error = ConstantValue.ALERT_ERROR_ENTER_SCHOOL;
            else if (string.IsNullOrEmpty(GradeId))
                error = ConstantValue.ALERT_ERROR_ENTER_GRADE;
            else if (string.IsNullOrEmpty(ClassId))
                error = ConstantValue.ALERT_ERROR_ENTER_CLASS;

            if (error == null)
                return true;
            // The toast is awaited before the false goes back to SaveUserDetail.
            await DisplayToast(ToastNotificationType.Error, ConstantValue.ALERT_ERROR, error);
            return false;
        }
    }
}
