using System.Collections.Generic;
using System.Threading.Tasks;
using BrireRel.Model;
using BrireRel.Network;

namespace BrireRel.ViewModels
{
    /// <summary>
    /// One subject's page: the exam list, scores and class-representative flag of
    /// ExamListWithTypeViewModel, with the subject's exams in place of a typed list.
    /// </summary>
    public class SubjectViewModel : ExamListWithTypeViewModel
    {
        protected override Task<ServiceResponse<IEnumerable<Exam>>> FetchExams(int pageNo)
        {
            return _service.GetExamList(SubjectID);
        }
    }
}
