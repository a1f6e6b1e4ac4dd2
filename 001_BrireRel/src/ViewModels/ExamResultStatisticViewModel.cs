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
    /// One exam's statistics for the teacher, over all his classes (ClassId 0) or one class: how
    /// many have finished, the 优秀/及格/不及格 counts and each question's correct rate by type.
    /// </summary>
    public class ExamResultStatisticViewModel : ViewModelBase
    {
        /// <summary>
        /// Bars are drawn to the page's 200-wide track: a length is the share of it.
        /// </summary>
        const double BAR_LENGTH = 200;

        readonly IExamService _service;
        readonly IGroupService _service_group;
        ExamStatistic _statistic = new ExamStatistic();

        public ExamResultStatisticViewModel(INavigation navigation)
        {
            using (AppContainer.Container.BeginLifetimeScope())
            {
                _service = AppContainer.Container.Resolve<IExamService>();
                _service_group = AppContainer.Container.Resolve<IGroupService>();
            }
            ClassList = new List<TeacherClass>();
        }

        public string ExamId { get; set; }

        /// <summary>
        /// The class shown; 0 for all classes.
        /// </summary>
        public int ClassId { get; set; }

        public List<TeacherClass> ClassList { get; private set; }

        public IEnumerable<ExamDetailStatisticsGroup> ExamGroups
        {
            get { return _statistic.ExamGroups ?? new List<ExamDetailStatisticsGroup>(); }
        }

        /// <summary>
        /// The students given the exam: those of the class shown, or of all classes.
        /// </summary>
        public int TolNum
        {
            get { return ClassList.Where(c => ClassId == 0 || c.ClassId == ClassId).Sum(c => c.StudentCount); }
        }

        /// <summary>
        /// The students whose sheets are marked, the statistics' TotalNum.
        /// </summary>
        public int TotalFinishNum
        {
            get { return _statistic.TotalNum; }
        }

        public double FinishedRate
        {
            get { return TolNum == 0 ? 0 : Math.Round(TotalFinishNum * 100d / TolNum); }
        }

        public double FinishedLength
        {
            get { return TolNum == 0 ? 0 : Math.Min(TotalFinishNum, TolNum) * BAR_LENGTH / TolNum; }
        }

        public int YxNum
        {
            get { return _statistic.YxNum; }
        }

        public int JgNum
        {
            get { return _statistic.JgNum; }
        }

        public int BjgNum
        {
            get { return _statistic.BjgNum; }
        }

        /// <summary>
        /// 及格率: 优秀 and 及格 together.
        /// </summary>
        public double PassedRate
        {
            get { return Math.Round(_statistic.DistinctionNumberPer + _statistic.PassNumberPer); }
        }

        public double ExcellentLength
        {
            get { return _statistic.DistinctionNumberPer * BAR_LENGTH / 100; }
        }

        public double PassLength
        {
            get { return _statistic.PassNumberPer * BAR_LENGTH / 100; }
        }

        public double NotPassLength
        {
            get { return _statistic.FailNumberPer * BAR_LENGTH / 100; }
        }

        /// <summary>
        /// Loads the teacher's classes once, then the statistics of ClassId; after an error the
        /// figures shown before stay.
        /// </summary>
        public async Task LoadExamStatistics()
        {
            if (ClassList.Count == 0)
            {
                var classes = await LoadListAsync(() => _service_group.GetTeacherClasses());
                if (classes != null)
                    ClassList = classes.ToList();
            }
            var response = await CallAsync(() => ClassId == 0 ? _service.GetExamStatistics(ExamId) : _service.GetClassExamStatistics(ExamId, ClassId));
            if (response != null && response.Value != null)
                _statistic = response.Value;
        }
    }
}
