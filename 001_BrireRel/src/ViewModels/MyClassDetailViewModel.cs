/*
 * Backs a class detail screen. LoadClassDetail fetches a ClassDetail for ClassId from the group
 * service and spreads it into bindable properties, the member grid array and the group list.
 * SetKdb and ProcessStudentRequest send changes through the register service and show API errors
 * as toasts. Each scalar property raises a change notification only when its value changes, while
 * the three arrays notify on every set. The grid's layout is derived: UserColumnCount comes from
 * screen metrics and UserRowCount from ClassMembers, so ClassMembers must be loaded before the row
 * count is read.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using System.ComponentModel;

using Xamarin.Forms;
using BrireRel.Repository.Abstract;
using System.Net;
using System.Net.Http;
using BrireRel.Network;
using BrireRel.Model;
using BrireRel.Helpers;

namespace BrireRel.ViewModels
{
    public class MyClassDetailViewModel : ViewModelBase
    {
        readonly IGroupService _service;
        readonly IRegisterService _service_register;
        public static string ClassIdPropertyName = "ClassId";
        public static string SchoolNamePropertyName = "SchoolName";
        public static string ClassNamePropertyName = "ClassName";
        public static string KdbNamePropertyName = "KdbName";

        public MyClassDetailViewModel()
        {
            // Both services are resolved once here and kept for the view model's lifetime.
            using (var scope = AppContainer.Container.BeginLifetimeScope())
            {
                _service = AppContainer.Container.Resolve<IGroupService>();
                _service_register = AppContainer.Container.Resolve<IRegisterService>();
            }
        }
        string _classId;
        public string ClassId
        {
            get { return _classId; }
            set
            {
                // Ordinal comparison means setting an identical string raises no notification; the
                // other string properties use the same guard.
                if (string.Equals(_classId, value, StringComparison.Ordinal))
                    return;

                _classId = value;
                OnPropertyChanged("ClassId");
            }
        }
        string _schoolName;
        public string SchoolName
        {
            get { return _schoolName; }
            set
            {
                if (string.Equals(_schoolName, value, StringComparison.Ordinal))
                    return;

                _schoolName = value;
                OnPropertyChanged("SchoolName");
            }
        }
        string _className;
        public string ClassName
        {
            get { return _className; }
            set
            {
                if (string.Equals(_className, value, StringComparison.Ordinal))
                    return;

                _className = value;
                OnPropertyChanged("ClassName");
            }
        }
        string _kdbName;
        public string KdbName
        {
            get { return _kdbName; }
            set
            {
                if (string.Equals(_kdbName, value, StringComparison.Ordinal))
                    return;

                _kdbName = value;
                OnPropertyChanged("KdbName");
            }
        }
        string _newKdbName;
        public string NewKdbName
        {
            get { return _newKdbName; }
            set
            {
                if (string.Equals(_newKdbName, value, StringComparison.Ordinal))
                    return;

                _newKdbName = value;
                OnPropertyChanged("NewKdbName");
            }
        }
        int _newKdbId;
        public int NewKdbId
        {
            get { return _newKdbId; }
            set
            {
                if (_newKdbId == value)
                    return;

                _newKdbId = value;
                OnPropertyChanged("NewKdbId");
            }
        }
        int _oldKdbId;
        public int OldKdbId
        {
            get { return _oldKdbId; }
            set
            {
                if (_oldKdbId == value)
                    return;

                _oldKdbId = value;
                OnPropertyChanged("OldKdbId");
            }
        }
        ClassDetail _classDetailInfo;
        public ClassDetail ClassDetailInfo
        {
            get { return _classDetailInfo; }
            set
            {
                // This is reference equality, so assigning a different ClassDetail object always
                // notifies, even when its contents match.
                if (_classDetailInfo == value)
                    return;
                _classDetailInfo = value;
                OnPropertyChanged("ClassDetailInfo");
            }
        }
        UserDetail[] _pendingMembers;
        public UserDetail[] PendingMembers
        {
            get { return _pendingMembers; }
            set
            {
                // There is no equality guard, so every assignment refreshes bindings, including
                // assigning the same array again.
                _pendingMembers = value;
                OnPropertyChanged("PendingMembers");
            }
        }
        UserDetail[] _classMembers;
        public UserDetail[] ClassMembers
        {
            get { return _classMembers; }
            set
            {
                _classMembers = value;
                // The row count is derived from this array's length, so its binding is refreshed
                // along with it.
                OnPropertyChanged("UserRowCount");
                OnPropertyChanged("ClassMembers");
            }
        }
        Group[] _classGroups;
        public Group[] ClassGroups
        {
            get { return _classGroups; }
            set
            {
                _classGroups = value;
                OnPropertyChanged("ClassGroups");
            }
        }
        /// <summary>
        /// Sends the new and old Kdb ids as strings. On success, the shown name and the old id
        /// follow the new values, so a further change sends the current Kdb as the old one. An API
        /// error leaves both unchanged, and any exception is only logged.
        /// </summary>
        public async Task SetKdb()
        {
            try
            {
                ServiceResponse<bool> response = await _service_register.SetKdb(NewKdbId.ToString(), OldKdbId.ToString());
                if (response.Error == null)
                {
                    KdbName = NewKdbName;
                    OldKdbId = NewKdbId;
                    return;
                }
                await DisplayApiExceptionToast(response.Error.Errors);
            }
            catch (Exception ex)
            {
                LogMessage.Log(ex.Message);
            }
        }
        /// <summary>
        /// Accepting calls SetMemberRequest and refusing calls SetMemberRefuse, both keyed by the
        /// user's id. Success does not update PendingMembers or ClassMembers here.
        /// </summary>
        public async Task ProcessStudentRequest(UserDetail user, bool accept)
        {
            try
            {
                ServiceResponse<bool> response = new ServiceResponse<bool>();
                if (accept)
                    response = await _service_register.SetMemberRequest(user.UserId.ToString());
                else
                    response = await _service_register.SetMemberRefuse(user.UserId.ToString());

                if (response.Error == null)
                {
                    return;
                }
                if (response.Error != null)
                {
                    await DisplayApiExceptionToast(response.Error.Errors);
                    return;
                }
            }
            catch (WebException ex)
            {
                // Only these two network exception types are caught, so any other exception
                // reaches the awaiting caller.
                await DisplayNetworkError();
            }
            catch (HttpRequestException ex)
            {
                await DisplayNetworkError();
            }
        }
        public int UserColumnCount
        {
            get {
                 // The column count is the screen width divided by one scaled icon slot plus
                 // padding, rounded down. For example, a width of 360 over a slot of 80 gives 4.5,
                 // which floors to 4.
                 return (int)Math.Floor(Utility.ScreenWidth/(ConstantValue.USER_ICON_HEIGHT* Utility.ScreenHeightRatio
                   + ConstantValue.PADDING_VALUE));
            }
            set {
                // Nothing is stored and the count is always recomputed. Assigning a value that
                // differs from the computed one only raises notifications for both counts.
                if (this.UserColumnCount == value)
                {
                    return;
                }
                this.OnPropertyChanged("UserRowCount");
                this.OnPropertyChanged("UserColumnCount");
            }
        }
        public int UserRowCount
        {
            // The result rounds up so a partial row still counts: 9 members over 4 columns gives
            // 2.25, so 3 rows. It requires ClassMembers to be set first.
            get { return (int)Math.Ceiling((double)this.ClassMembers.Length / (double)this.UserColumnCount); }
            set
            {
                if (this.UserRowCount == value)
                    return;

                this.OnPropertyChanged("UserRowCount");
            }
        }
        /// <summary>
        /// Fetches the class ClassId names and fills every bound property; IsLoading is cleared in
        /// finally on every path.
        /// </summary>
        public async Task LoadClassDetail()
        {
            try
            {
                this.IsLoading = true;
                ServiceResponse<ClassDetail> response = await this._service.GetClassDetail(ClassId);
                if (response.Error == null)
                {
                    ClassDetailInfo = response.Value;

                    // NewKdbId returns to 0, so no new selection is pending. OldKdbId takes the
                    // current Kdb's id, so SetKdb later sends the right pair.
                    this.NewKdbId = 0;
                    this.OldKdbId = ClassDetailInfo.KdbProfile.UserId;
                    this.ClassId = ClassDetailInfo.ClassId.ToString();
                    this.ClassName = ClassDetailInfo.ClassName.ToString();
                    this.SchoolName = ClassDetailInfo.SchoolName;
                    this.KdbName = ClassDetailInfo.KdbProfile.FullName;

                    var userList = this.ClassDetailInfo.MemberProfiles;
                    // Counts members whose Role is "Teacher"; this decides whether the Kdb
                    // profile is added to the member grid.
                    int teacherCount = (from n in userList 
                                        where (n.Role == "Teacher") 
                                        select n).Count();

                    // The array has one extra slot so the Kdb profile can lead the grid. For
                    // example, 4 members with at most one teacher become 5 entries, with the Kdb
                    // at index 0.
                    UserDetail[] newClassUserList = new UserDetail[ClassDetailInfo.MemberProfiles.Count + 1];
                    // This new UserDetail copies only the name, id and avatar from the Kdb
                    // profile; its other fields keep their defaults.
                    UserDetail kdbProfileUser = new UserDetail();
                    kdbProfileUser.FullName = KdbName;
                    kdbProfileUser.UserId = ClassDetailInfo.KdbProfile.UserId;
                    kdbProfileUser.Avatar = ClassDetailInfo.KdbProfile.Avatar;
                    if(teacherCount <2)
                    {
                    newClassUserList[0] = kdbProfileUser;
                    for (int i = 0; i < ClassDetailInfo.MemberProfiles.Count; i++)
                    {
                        newClassUserList[i+1] = this.ClassDetailInfo.MemberProfiles[i];
                    }
                    this.ClassMembers = newClassUserList;
                    }
                    else
                    {
                         // With two or more teachers, the member list is shown as it is, without
                         // the Kdb entry.
                         UserDetail[] newClassUserList1 = new UserDetail[ClassDetailInfo.MemberProfiles.Count ];

                         for (int i = 0; i < ClassDetailInfo.MemberProfiles.Count; i++)
                    {
                        newClassUserList1[i ] = this.ClassDetailInfo.MemberProfiles[i];
                    }
                     this.ClassMembers = newClassUserList1;
                    }
                    // ToArray copies the list, so later additions or removals on ClassDetailInfo's
                    // lists do not reach this bound array.
                    this.PendingMembers = ClassDetailInfo.PendingProfiles.ToArray();

                    for (int i = 0; i < ClassDetailInfo.Groups.Count; i++)
                    {
                        // Each group's ClassName becomes the class name plus a 1-based group
                        // number, so class "A" gives "A_第1组" for its first group. This changes the
                        // group objects inside ClassDetailInfo as well.
                        ClassDetailInfo.Groups[i].ClassName = ClassName + "_第" + (i + 1).ToString() + "组";
                    }

                    this.ClassGroups = ClassDetailInfo.Groups.ToArray();
                }
                else
                {
                    // API errors leave all previously bound values as they were.
                    await DisplayApiExceptionToast(response.Error.Errors);
                }
            }
            catch (WebException ex)
            {
                await DisplayNetworkError();
            }
            catch (HttpRequestException ex)
            {
                await DisplayNetworkError();
            }
            catch (Exception ex)
            {
                // Any other exception is only logged, and properties assigned before it stay
                // updated.
                LogMessage.Log(ex.Message);
            }
            finally
            {
                this.IsLoading = false;
            }
        }
    }
}
