/*
 * Declares the exam calls to the server: listing, counts, questions and answers, timing,
 * favourites, statistics, and the teacher's freeze, finish, delete and publish steps. Each returns
 * a ServiceResponse whose Error is null on success. Callers such as the list view model read Value
 * only in that case and show Error.Errors otherwise.
 */
using BrireRel.Model;
using BrireRel.Network;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrireRel.Repository.Abstract
{
    public interface IExamService
    {
        Task<ServiceResponse<ExamCount>> GetExamCount();

        Task<ServiceResponse<IEnumerable<Exam>>> GetExamList(string subjectId);

        /// <summary>
        /// Type and status are passed as strings; the list view model sends pageNo from 1 and
        /// pageSize 30.
        /// </summary>
        Task<ServiceResponse<IEnumerable<Exam>>> GetExamListByType(string type, string status, int pageNo, int pageSize);

        Task<ServiceResponse<ExamQuestion>> GetQuestionList(string examId);

        Task<ServiceResponse<bool>> SaveQuestion(Question question);
        Task<ServiceResponse<IEnumerable<Subject>>> Subjects();

        Task<ServiceResponse<bool>> SaveMultipleQuestions(List<Question> questions);
        /// <summary>
        /// The seconds are sent as a string, keyed by the answer id.
        /// </summary>
        Task<ServiceResponse<bool>> SaveExamTime(string answerId, string totalSeconds);

        /// <summary>
        /// Clears an exam's new-exam indicator on the server; callers clear the local
        /// Exam.Indicator only when Error is null.
        /// </summary>
        Task<ServiceResponse<bool>> ClearExamIndicator(string examId);

        Task<ServiceResponse<ExamStatistic>> GetExamStatistics(string examId);


        Task<ServiceResponse<bool>> UpdateFavourite(string questionid, bool isFavourite);

        Task<ServiceResponse<IEnumerable<FavouriteQuestion>>> GetFavourite();

        Task<ServiceResponse<bool>> SaveExam(ExamNew examNew);
        Task<ServiceResponse<bool>> KdbUpdateExam(ExamNew examNew);
        Task<ServiceResponse<IEnumerable<ExamNew>>> GetKdbCreatedExam();

        Task<ServiceResponse<bool>> SendAnswerCardToTeacher(string examId);
        /// <summary>
        /// Returns a subject's scores; the list view model keeps only the last twelve.
        /// </summary>
        Task<ServiceResponse<IEnumerable<double>>> GetScoreList(string subjectId);
        Task<ServiceResponse<bool>> SaveAnswerTime(string answerId, string seconds);

        /// <summary>
        /// The teacher's exams, pageNo from 1.
        /// </summary>
        Task<ServiceResponse<IEnumerable<Exam>>> GetByPagination(int pageNo, int pageSize);
        /// <summary>
        /// 收卷: the exam takes no more answers.
        /// </summary>
        Task<ServiceResponse<bool>> Freeze(int examId);
        /// <summary>
        /// 完成批改: the marking is done and the results go out.
        /// </summary>
        Task<ServiceResponse<bool>> Finish(int examId);
        Task<ServiceResponse<bool>> Delete(int examId);
        Task<ServiceResponse<bool>> UpdateAnswer(ExamSetAnswer examSetAnswer);
        Task<ServiceResponse<bool>> PublishExam(PublishExam publishExam);
        /// <summary>
        /// The exam's statistics over one of the teacher's classes.
        /// </summary>
        Task<ServiceResponse<ExamStatistic>> GetClassExamStatistics(string examId, int classId);
    }
}
