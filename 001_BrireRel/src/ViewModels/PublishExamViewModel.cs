using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using BrireRel.Model;
using BrireRel.Repository.Abstract;
using Xamarin.Forms;

namespace BrireRel.ViewModels
{
    /// <summary>
    /// Publishing one exam to the teacher's classes or to groups of them: loads the classes and
    /// each class's groups, and sends the selection the page makes in PublishExam.
    /// </summary>
    public class PublishExamViewModel : ViewModelBase
    {
        public static string PublishCommandPropertyName = "PublishCommand";
        public static string IsPublishEnablePropertyName = "IsPublishEnable";

        readonly IExamService _service;
        readonly IGroupService _service_group;
        readonly INavigation _navigation;

        public PublishExamViewModel(INavigation navigation)
        {
            using (AppContainer.Container.BeginLifetimeScope())
            {
                _service = AppContainer.Container.Resolve<IExamService>();
                _service_group = AppContainer.Container.Resolve<IGroupService>();
            }
            _navigation = navigation;
            PublishExam = new PublishExam
            {
                SelectedClasses = new List<int>(),
                SelectedGroups = new List<int>(),
                ClassList = new List<TeacherClass>(),
                ClassGroupsList = new List<ClassDetail>()
            };
        }

        public PublishExam PublishExam { get; private set; }

        public int AllClassCount
        {
            get { return PublishExam.ClassList.Count; }
        }

        /// <summary>
        /// Rows of four class tiles, e.g. 5 classes give 2.
        /// </summary>
        public int ClassRowCount
        {
            get { return (int)Math.Ceiling(AllClassCount / 4d); }
        }

        /// <summary>
        /// The groups of all the classes, class by class.
        /// </summary>
        public IEnumerable<Group> GroupList
        {
            get { return PublishExam.ClassGroupsList.SelectMany(c => c.Groups ?? new List<Group>()); }
        }

        public int AllGroupCount
        {
            get { return GroupList.Count(); }
        }

        bool _isPublishEnable;
        /// <summary>
        /// True once the classes are loaded, false while the exam is being published.
        /// </summary>
        public bool IsPublishEnable
        {
            get { return _isPublishEnable; }
            set
            {
                if (_isPublishEnable == value)
                    return;
                _isPublishEnable = value;
                OnPropertyChanged(IsPublishEnablePropertyName);
            }
        }

        /// <summary>
        /// Loads the teacher's classes, then each class's detail for its groups; a group's ClassName
        /// is its class's name, shown on its tile.
        /// </summary>
        public async Task LoadPublishExam()
        {
            var classes = await LoadListAsync(() => _service_group.GetTeacherClasses());
            if (classes == null)
                return;
            PublishExam.ClassList = classes.ToList();
            PublishExam.ClassGroupsList = new List<ClassDetail>();
            foreach (var teacherClass in PublishExam.ClassList)
            {
                var response = await CallAsync(() => _service_group.GetClassDetail(teacherClass.ClassId.ToString()));
                if (response == null || response.Value == null)
                    continue;
                foreach (var group in response.Value.Groups ?? new List<Group>())
                    group.ClassName = response.Value.ClassName;
                PublishExam.ClassGroupsList.Add(response.Value);
            }
            IsPublishEnable = true;
        }

        Command publishCommand;
        public Command PublishCommand
        {
            get { return publishCommand ?? (publishCommand = new Command(async () => await ExecutePublishCommand())); }
        }

        /// <summary>
        /// Publishes to the selected classes or groups (PublishExam.IsClassPublish says which) and
        /// returns to the exam list.
        /// </summary>
        async Task ExecutePublishCommand()
        {
            IsPublishEnable = false;
            var response = await CallAsync(() => _service.PublishExam(PublishExam));
            IsPublishEnable = true;
            if (response != null)
                await _navigation.PopAsync();
        }
    }
}
