/*
 * Wraps the exam web endpoints behind IExamService, mapping each method to one relative path and
 * passing the server's ServiceResponse back unchanged. The one exception is GetQuestionList, which
 * writes the exam id onto its result. Most methods build a throwaway HttpClient, pass the full
 * envelope type to the GetHttpContentWithToken or PostHttpContentWithToken extensions, and dispose
 * the client before returning. The teacher methods at the end instead hand their path to the
 * static GetWithToken and PostWithToken helpers, name only the payload type, and return the
 * helper's task without awaiting it. The class keeps no fields besides constant paths, so nothing
 * here ties one call to another.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using BrireRel.Model;
using BrireRel.Network;
using BrireRel.Repository.Abstract;

namespace BrireRel.Repository.Concrete
{
    /// <summary>
    /// Each call builds its own HttpClient around a fresh, empty CookieContainer, so no cookies
    /// carry over from one request to the next. Anything the service needs for a request must
    /// travel with that request.
    /// The teacher's paths (chosen once; session cookie sent):
    /// GET /Exam/GetTeacherExamList?pageno=&amp;pagesize= -> Exam[]
    /// GET /Exam/FreezeExam/{examId}, /Exam/FinishMarkExam/{examId}, /Exam/DeleteExam/{examId} -> bool
    /// POST /Exam/SetAnswers (ExamSetAnswer), /Exam/PublishExam (PublishExam) -> bool
    /// GET /Exam/ClassExamStatistics?examId=&amp;classId= -> ExamStatistic
    /// </summary>
    public class ExamService : IExamService
    {
        /// <summary>
        /// Every path is relative, and no client built in this class gets a base address, so the
        /// helper that sends the request must supply the host; methods extend a path either with
        /// "/" and an id as a path segment or with a query string.
        /// </summary>
        private const string SERVICE_EXAM_COUNT = "/Exam/GetExamCount";
        // 获取考试列表
        private const string SERVICE_EXAM_LIST = "/Exam/GetExamListBySubjectId";

        /// <summary>
        /// Queried with type, status, pageno and pagesize; see GetExamListByType for how they are
        /// joined.
        /// </summary>
        private const string SERVICE_EXAM_LIST_BY_TYPE = "/Exam/GetExamListByType";
        // 问题列表
        private const string SERVICE_QUESTION_LIST = "/Exam/AnswerQuestions";
        // 保存问题
        private const string SERVICE_SAVE_QUESTION = "/Answer/SaveAnswer";
        // 获取科目表
        private const string SERVICE_GET_SUBJECT = "/Exam/GetSubjectIndicators";
        // 保存问题
        private const string SERVICE_SAVE_QUESTIONS = "/Answer/SaveAnswers";

        /// <summary>
        /// This path and SERVICE_SAVE_ANSWER_TIME are separate endpoints with different query keys
        /// (totalSeconds against seconds), so the two time-saving methods are not interchangeable.
        /// </summary>
        private const string SERVICE_SAVE_QUESTION_TIME = "/Answer/SaveTotalScoreAndTime";

        private const string SERVICE_CLEAR_EXAM_INDICATOR = "/Answer/ClearRemarkIndicator";

        private const string SERVICE_GET_EXAM_STATISTICS = "/Exam/ExamStatistics";


        // 加入收藏
        private const string SERVICE_UPDATE_FAVOURITE = "/Answer/Favourite";

        private const string SERVICE_GET_FAVOURITE = "/Answer/GetFavourites";


        /// <summary>
        /// Creating and editing post the same ExamNew body to different paths, so the method
        /// chosen, not the payload, tells the server whether the exam is new.
        /// </summary>
        private const string SERVICE_CREATE_EXAM = "/Exam/CreateExam";

        private const string SERVICE_UPDATE_EXAM = "/Exam/kdbEditExam";


        /// <summary>
        /// Read by GetKdbCreatedExam, which returns ExamNew items rather than Exam.
        /// </summary>
        private const string SERVICE_GET_KDB_CREATE_EXAM = "/Exam/GetKdbExamList";

        private const string SERVICE_SEND_EXAM_TO_TEACHER = "/Exam/SendExam2Teacher";


        /// <summary>
        /// Takes the subject id as a path segment and answers with a plain list of doubles.
        /// </summary>
        private const string SERVICE_EXAM_SCORE_LIST = "/Exam/GetScoreListBySubjectId";


        /// <summary>
        /// 保存考试的答题时间
        /// </summary>
        private const string SERVICE_SAVE_ANSWER_TIME = "/Answer/SaveAnswerTime";

        private const string SERVICE_TEACHER_EXAM_LIST = "/Exam/GetTeacherExamList";
        // 收卷
        private const string SERVICE_FREEZE_EXAM = "/Exam/FreezeExam";
        // 完成批改
        private const string SERVICE_FINISH_EXAM = "/Exam/FinishMarkExam";
        private const string SERVICE_DELETE_EXAM = "/Exam/DeleteExam";
        // 设置答案
        private const string SERVICE_SET_ANSWERS = "/Exam/SetAnswers";
        private const string SERVICE_PUBLISH_EXAM = "/Exam/PublishExam";
        private const string SERVICE_CLASS_EXAM_STATISTICS = "/Exam/ClassExamStatistics";

        // 获取考试数量
        public async Task<ServiceResponse<ExamCount>> GetExamCount()
        {
            // The container is attached through the handler, and the client owns that handler, so
            // disposing the client afterwards also releases the handler and its cookies.
            var cookies = new CookieContainer();
            var handler1 = new HttpClientHandler { CookieContainer = cookies };
            var httpClient = new HttpClient(handler1);
            // The type argument is the whole ServiceResponse<ExamCount> envelope, whereas the
            // teacher methods further down name only the inner type and let their helper add the
            // envelope.
            var response = await httpClient.GetHttpContentWithToken<ServiceResponse<ExamCount>>(SERVICE_EXAM_COUNT);
            httpClient.Dispose();

            return response;
        }

        /// <summary>
        ///获取考试列表
        /// </summary>
        public async Task<ServiceResponse<IEnumerable<Exam>>> GetExamList(string subjectId)
        {
            var cookies = new CookieContainer();
            var handler1 = new HttpClientHandler { CookieContainer = cookies };
            var httpClient = new HttpClient(handler1);
            // The id goes in as a path segment, so GetExamList("7") requests
            // /Exam/GetExamListBySubjectId/7.
            var response = await httpClient.GetHttpContentWithToken<ServiceResponse<IEnumerable<Exam>>>(SERVICE_EXAM_LIST + "/" + subjectId);
            httpClient.Dispose();
            return response;
        }


        public async Task<ServiceResponse<IEnumerable<Exam>>> GetExamListByType(string type, string status, int pageNo, int pageSize)
        {
            var cookies = new CookieContainer();
            var handler1 = new HttpClientHandler { CookieContainer = cookies };
            var httpClient = new HttpClient(handler1);

            // The arguments are concatenated in a fixed order, so GetExamListByType("1", "2", 3,
            // 20) requests /Exam/GetExamListByType?type=1&status=2&pageno=3&pagesize=20.
            var response = await httpClient.GetHttpContentWithToken<ServiceResponse<IEnumerable<Exam>>>(SERVICE_EXAM_LIST_BY_TYPE + "?" + "type=" + type + "&status=" + status + "&pageno=" + pageNo + "&pagesize=" + pageSize);
            httpClient.Dispose();
            return response;
        }



        public async Task<ServiceResponse<ExamQuestion>> GetQuestionList(string examId)
        {
            var cookies = new CookieContainer();
            var handler1 = new HttpClientHandler { CookieContainer = cookies };
            var httpClient = new HttpClient(handler1);
            // The exam id travels in the path here, and the same id is written back onto the
            // result once the call returns.
            var response = await httpClient.GetHttpContentWithToken<ServiceResponse<ExamQuestion>>(SERVICE_QUESTION_LIST + "/" + examId);
            httpClient.Dispose();
            // Stamps the requested id onto the result so callers get it back alongside the
            // questions; a failed reply has no Value and carries its Error instead.
            if (response.Value != null)
                response.Value.ExamId = examId;
            return response;
        }

        public async Task<ServiceResponse<bool>> SaveQuestion(Question question)
        {
            var cookies = new CookieContainer();
            var handler1 = new HttpClientHandler { CookieContainer = cookies };
            var httpClient = new HttpClient(handler1);
            // The Question object itself is the request body, with no wrapper, unlike the batch
            // save below.
            var response = await httpClient.PostHttpContentWithToken<ServiceResponse<bool>>(SERVICE_SAVE_QUESTION, question);
            
            httpClient.Dispose();
            return response;
        }

        public async Task<ServiceResponse<IEnumerable<Subject>>> Subjects()
        {
            var cookies = new CookieContainer();
            var handler1 = new HttpClientHandler { CookieContainer = cookies };
            var httpClient = new HttpClient(handler1);
            var response = await httpClient.GetHttpContentWithToken<ServiceResponse<IEnumerable<Subject>>>(SERVICE_GET_SUBJECT);
            httpClient.Dispose();
            return response;
        }

        public async Task<ServiceResponse<bool>> SaveMultipleQuestions(List<Question> questions)
        {
            var cookies = new CookieContainer();
            var handler1 = new HttpClientHandler { CookieContainer = cookies };
            var httpClient = new HttpClient(handler1);

            // The list is wrapped in a SaveKdbQuestionRequest whose AnswerAction is the integer
            // value of ExamAnswerAction.TempSave, so the server receives a number, not the enum
            // name.
            var response = await httpClient.PostHttpContentWithToken<ServiceResponse<bool>>(SERVICE_SAVE_QUESTIONS,
                new SaveKdbQuestionRequest { Answers = questions, AnswerAction = (int)ExamAnswerAction.TempSave });
            httpClient.Dispose();

            return response;
        }

        public async Task<ServiceResponse<bool>> SaveExamTime(string answerId, string totalSeconds)
        {
            var cookies = new CookieContainer();
            var handler1 = new HttpClientHandler { CookieContainer = cookies };
            var httpClient = new HttpClient(handler1);

            // The save is made with a GET whose values are in the query; SaveExamTime("a1", "90")
            // requests /Answer/SaveTotalScoreAndTime?id=a1&totalSeconds=90.
            var response = await httpClient.GetHttpContentWithToken<ServiceResponse<bool>>(SERVICE_SAVE_QUESTION_TIME + "?id=" + answerId + "&totalSeconds=" + totalSeconds);
            httpClient.Dispose();

            return response;
        }

        public async Task<ServiceResponse<bool>> ClearExamIndicator(string examId)
        {
            var cookies = new CookieContainer();
            var handler1 = new HttpClientHandler { CookieContainer = cookies };
            var httpClient = new HttpClient(handler1);

            // The query key is id even though the argument is an exam id.
            var response = await httpClient.GetHttpContentWithToken<ServiceResponse<bool>>(SERVICE_CLEAR_EXAM_INDICATOR + "?id=" + examId);
            httpClient.Dispose();

            return response;
        }

        public async Task<ServiceResponse<ExamStatistic>> GetExamStatistics(string examId)
        {

            var cookies = new CookieContainer();
            var handler1 = new HttpClientHandler { CookieContainer = cookies };
            var httpClient = new HttpClient(handler1);

            // Only the exam id is sent, so no class filter applies; GetClassExamStatistics adds
            // classId for a single class.
            var response = await httpClient.GetHttpContentWithToken<ServiceResponse<ExamStatistic>>(SERVICE_GET_EXAM_STATISTICS + "?examId=" + examId);
            httpClient.Dispose();
            return response;
        }

        public async Task<ServiceResponse<bool>> UpdateFavourite(string questionid, bool isFavourite)
        {
            var cookies = new CookieContainer();
            var handler1 = new HttpClientHandler { CookieContainer = cookies };
            var httpClient = new HttpClient(handler1);

            // The same FavouriteQuestion type is sent here to set one flag and is read back as a
            // list by GetFavourite, so its shape serves both directions.
            var response = await httpClient.PostHttpContentWithToken<ServiceResponse<bool>>(SERVICE_UPDATE_FAVOURITE,
                new FavouriteQuestion() { Id = questionid, IsFavourite = isFavourite });
            httpClient.Dispose();
            return response;
        }

        public async Task<ServiceResponse<IEnumerable<FavouriteQuestion>>> GetFavourite()
        {
            var cookies = new CookieContainer();
            var handler1 = new HttpClientHandler { CookieContainer = cookies };
            var httpClient = new HttpClient(handler1);
          
            // No arguments are sent, so which favourites come back is left to the server.
            var response = await httpClient.GetHttpContentWithToken<ServiceResponse<IEnumerable<FavouriteQuestion>>>(SERVICE_GET_FAVOURITE);
            httpClient.Dispose();

            return response; 
        }

        public async Task<ServiceResponse<bool>> SaveExam(ExamNew examNew)
        {
            var cookies = new CookieContainer();
            var handler1 = new HttpClientHandler { CookieContainer = cookies };
            var httpClient = new HttpClient(handler1);

            // Posts to the create path; KdbUpdateExam sends the same ExamNew type to the edit
            // path.
            var response = await httpClient.PostHttpContentWithToken<ServiceResponse<bool>>(SERVICE_CREATE_EXAM, examNew);
            httpClient.Dispose();

            return response;
        }

        public async Task<ServiceResponse<IEnumerable<ExamNew>>> GetKdbCreatedExam()
        {
            var cookies = new CookieContainer();
            var handler1 = new HttpClientHandler { CookieContainer = cookies };
            var httpClient = new HttpClient(handler1);
     
            // The result items are ExamNew, the same type SaveExam and KdbUpdateExam post.
            var response = await httpClient.GetHttpContentWithToken<ServiceResponse<IEnumerable<ExamNew>>>(SERVICE_GET_KDB_CREATE_EXAM);
            httpClient.Dispose();

            return response; 
        }

        public async Task<ServiceResponse<bool>> SendAnswerCardToTeacher(string examId)
        {
            var cookies = new CookieContainer();
            var handler1 = new HttpClientHandler { CookieContainer = cookies };
            var httpClient = new HttpClient(handler1);
            // A GET with the exam id as a path segment, e.g. "12" gives /Exam/SendExam2Teacher/12.
            var response = await httpClient.GetHttpContentWithToken<ServiceResponse<bool>>(SERVICE_SEND_EXAM_TO_TEACHER + "/" + examId);
            httpClient.Dispose();
            return response;
        }

        public async Task<ServiceResponse<bool>> KdbUpdateExam(ExamNew examNew)
        {
            var cookies = new CookieContainer();
            var handler1 = new HttpClientHandler { CookieContainer = cookies };
            var httpClient = new HttpClient(handler1);

            // Posts to the edit path named in SERVICE_UPDATE_EXAM; the body type matches
            // SaveExam's.
            var response = await httpClient.PostHttpContentWithToken<ServiceResponse<bool>>(SERVICE_UPDATE_EXAM, examNew);
            httpClient.Dispose();

            return response;
        }

        public async Task<ServiceResponse<IEnumerable<double>>> GetScoreList(string subjectId)
        {
            var cookies = new CookieContainer();
            var handler1 = new HttpClientHandler { CookieContainer = cookies };
            var httpClient = new HttpClient(handler1);
            // The reply payload is a bare list of doubles, with no exam ids beside the scores.
            var response = await httpClient.GetHttpContentWithToken<ServiceResponse<IEnumerable<double>>>(SERVICE_EXAM_SCORE_LIST + "/" + subjectId);
            httpClient.Dispose();
            return response;
        }

        public async Task<ServiceResponse<bool>> SaveAnswerTime(string answerId, string seconds)
        {
            var cookies = new CookieContainer();
            var handler1 = new HttpClientHandler { CookieContainer = cookies };
            var httpClient = new HttpClient(handler1);

            // Same id key as SaveExamTime but seconds instead of totalSeconds;
            // SaveAnswerTime("a1", "30") requests /Answer/SaveAnswerTime?id=a1&seconds=30.
            var response = await httpClient.GetHttpContentWithToken<ServiceResponse<bool>>(SERVICE_SAVE_ANSWER_TIME + "?" + "id=" + answerId + "&seconds=" + seconds);
            httpClient.Dispose();

            return response;
        }

        public Task<ServiceResponse<IEnumerable<Exam>>> GetByPagination(int pageNo, int pageSize)
        {
            // Not async: the helper's task is returned as is, and the caller's await completes it;
            // GetByPagination(2, 10) requests /Exam/GetTeacherExamList?pageno=2&pagesize=10.
            return Network.HttpClientExtensions.GetWithToken<IEnumerable<Exam>>(SERVICE_TEACHER_EXAM_LIST + "?pageno=" + pageNo + "&pagesize=" + pageSize);
        }

        public Task<ServiceResponse<bool>> Freeze(int examId)
        {
            // The int id is turned into text and appended as a path segment, so Freeze(42)
            // requests /Exam/FreezeExam/42.
            return Network.HttpClientExtensions.GetWithToken<bool>(SERVICE_FREEZE_EXAM + "/" + examId);
        }

        public Task<ServiceResponse<bool>> Finish(int examId)
        {
            // Same shape as Freeze, on the mark-finishing path; Finish(42) requests
            // /Exam/FinishMarkExam/42.
            return Network.HttpClientExtensions.GetWithToken<bool>(SERVICE_FINISH_EXAM + "/" + examId);
        }

        public Task<ServiceResponse<bool>> Delete(int examId)
        {
            // Deletion also goes out as a GET with the id in the path, like Freeze and Finish.
            return Network.HttpClientExtensions.GetWithToken<bool>(SERVICE_DELETE_EXAM + "/" + examId);
        }

        public Task<ServiceResponse<bool>> UpdateAnswer(ExamSetAnswer examSetAnswer)
        {
            // The method name differs from the path: UpdateAnswer posts its ExamSetAnswer to
            // /Exam/SetAnswers.
            return Network.HttpClientExtensions.PostWithToken<bool>(SERVICE_SET_ANSWERS, examSetAnswer);
        }

        public Task<ServiceResponse<bool>> PublishExam(PublishExam publishExam)
        {
            // The PublishExam object is posted as the body; the reply is only a bool.
            return Network.HttpClientExtensions.PostWithToken<bool>(SERVICE_PUBLISH_EXAM, publishExam);
        }

        public Task<ServiceResponse<ExamStatistic>> GetClassExamStatistics(string examId, int classId)
        {
            // The only method here that passes a value through RegisterService.EscapeQueryValue
            // before putting it in the query; classId is an int, so its digits are appended
            // directly.
            return Network.HttpClientExtensions.GetWithToken<ExamStatistic>(SERVICE_CLASS_EXAM_STATISTICS + "?examId=" + RegisterService.EscapeQueryValue(examId) + "&classId=" + classId);
        }
    }
}
