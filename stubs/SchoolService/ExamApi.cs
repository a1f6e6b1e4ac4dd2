// Stand-in of the school web service: the /Exam and /Answer parts (exam lists, sheets, scoring, statistics,
// favourites, the class representative's answer cards).
// Semantics, chosen once:
// - type = comma list of EnumExamRequestType names: Y = exams (EnumExamType.Exam), P = homework (HomeWork); empty = both.
//   Practice items are listed only per subject.
// - status = comma list of EnumExamStatus names; empty = any. A student's status comes from his answer sheet:
//   submitted -> Marked when no subjective answer (填空, 问答) waits for the teacher's mark, else Submitted;
//   not submitted and the Deadline passed -> Freezed (收卷) when he had begun (answers or time), else NotAnswer;
//   else Released (pending). Home counts: pending = Released; finished = Submitted, Marked, Freezed, NotAnswer.
// - Paging: pageno from 1, pagesize (0 = all); newest first. Indicator: the student has not opened the exam yet.
// - Scoring: 单选, 多选 (order-free) and 判断 earn their full value when the answer equals CorrectAnswer, else 0;
//   填空 and 问答 earn the teacher's mark, 0 when left empty. Correct answers and points show once the sheet is closed.
// - Statistics over the class's marked sheets: >= 85% 优秀, >= 60% 及格, else 不及格.
namespace SchoolService;

public static partial class SchoolServer
{
    public class QuestionBody { public int ID { get; set; } public List<string> Answer { get; set; } }
    public class SaveAnswersBody { public List<QuestionBody> Answers { get; set; } public int AnswerAction { get; set; } }
    public class FavouriteBody { public string Id { get; set; } public bool IsFavourite { get; set; } }
    public class CardBody { public int Id { get; set; } public string Name { get; set; } public string Content { get; set; } public int SubjectId { get; set; } public int Minites { get; set; } public int ExamType { get; set; } public List<CardDetail> ExamDetail { get; set; } }

    static readonly string[] ExamTypes = { "Exam", "HomeWork", "Practice" };
    static readonly string[] ExamStatuses = { "Released", "Freezed", "Marked", "NotAnswer", "Submitted" };
    static readonly string[] Subjective = { "填空", "问答" };

    static string Q(HttpContext ctx, string key) => ctx.Request.Query[key].ToString();
    static string[] Split(string list) => list.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    static string Host(HttpContext ctx) => ctx.Request.Scheme + "://" + ctx.Request.Host;

    static IResult Auth(HttpContext ctx, State s, Func<UserRec, IResult> f)
    {
        var u = CurrentUser(ctx, s);
        return u == null ? Fail("未登录", 401) : f(u);
    }

    static IEnumerable<ExamRec> ExamsOf(State s, UserRec u) => s.Exams.Where(e => e.SchoolId == u.SchoolId && e.ClassId == u.ClassId);
    static ExamRec ExamOf(State s, UserRec u, string id) => ExamsOf(s, u).FirstOrDefault(e => e.Id.ToString() == id);

    static AnswerRec SheetOf(State s, ExamRec e, UserRec u)
    {
        var a = s.Sheet(e.Id, u.Id);
        if (a == null) s.Sheets.Add(a = new AnswerRec { Id = s.Sheets.Count == 0 ? 1 : s.Sheets.Max(x => x.Id) + 1, ExamId = e.Id, UserId = u.Id });
        return a;
    }

    static List<string> AnswerOf(AnswerRec a, int q) => a != null && a.Answers.TryGetValue(q, out var l) ? l : new();
    static List<string> Given(AnswerRec a, int q) => AnswerOf(a, q).Where(x => !string.IsNullOrEmpty(x)).ToList();

    /// <summary>The question's points on the sheet; null while a subjective answer waits for its mark.</summary>
    static double? Points(QuestionRec q, AnswerRec a)
    {
        var given = Given(a, q.Id);
        if (!Subjective.Contains(q.Type))
            return given.Count > 0 && given.Order().SequenceEqual(Split(q.CorrectAnswer ?? "").Order(), StringComparer.OrdinalIgnoreCase) ? q.Value : 0;
        if (given.Count == 0) return 0;
        return a.Marks.TryGetValue(q.Id, out var m) ? m : null;
    }

    static string Status(ExamRec e, AnswerRec a)
    {
        if (a?.Submitted == true) return e.Questions.All(q => Points(q, a) != null) ? "Marked" : "Submitted";
        if (e.Deadline < DateTime.Now) return a != null && (a.UsedSeconds > 0 || a.Answers.Keys.Any(q => Given(a, q).Count > 0)) ? "Freezed" : "NotAnswer";
        return "Released";
    }

    static double Score(ExamRec e, AnswerRec a) => e.Questions.Sum(q => Points(q, a) ?? 0);
    static double Total(ExamRec e) => e.Questions.Sum(q => q.Value);
    static double Percentage(ExamRec e, AnswerRec a) => Total(e) == 0 ? 0 : Math.Round(Score(e, a) * 100 / Total(e));

    static object ExamItem(State s, ExamRec e, UserRec u)
    {
        var a = s.Sheet(e.Id, u.Id);
        var st = Status(e, a);
        return new { e.Id, e.Name, e.ExamType, e.Releasedate, TotalPercentage = st == "Marked" ? Percentage(e, a) : 0, Status = st, Indicator = a?.Opened != true };
    }

    static object QuestionItem(ExamRec e, QuestionRec q, AnswerRec a, UserRec u, bool closed)
    {
        var given = AnswerOf(a, q.Id);
        return new
        {
            ID = q.Id, IsFavourite = u.Favourites.Contains(q.Id), QuestionType = q.Type, q.Content, ExamName = e.Name,
            AnswerString = string.Join(",", given), Answer = given, CorrectAnswer = closed ? q.CorrectAnswer : null,
            Score = closed ? Points(q, a) ?? 0 : 0, SValue = q.Value
        };
    }

    /// <summary>Stores an answer on an open sheet; null when done, else the failure.</summary>
    static IResult SaveOne(State s, UserRec u, QuestionBody b)
    {
        var e = ExamsOf(s, u).FirstOrDefault(x => x.Questions.Any(q => q.Id == b?.ID));
        if (e == null) return Fail("题目不存在", 404);
        var a = SheetOf(s, e, u);
        var st = Status(e, a);
        if (st != "Released") return Fail(st == "Freezed" || st == "NotAnswer" ? "考试已经收卷，不能继续答题" : "答题卡已提交");
        a.Answers[b.ID] = (b.Answer ?? new()).Where(x => x != null).ToList();
        return null;
    }

    static IResult CardError(State s, UserRec u, CardBody b)
    {
        if (b == null || !u.KdbSubjects.Contains(b.SubjectId.ToString())) return Fail("您不是该科目的课代表", 403);
        if (string.IsNullOrWhiteSpace(b.Name)) return Fail("请输入考试名称");
        if (b.ExamDetail == null || b.ExamDetail.Count == 0 || b.ExamDetail.Any(d => d.Count <= 0 || d.Score <= 0)) return Fail("题数和分值不能为0");
        return null;
    }

    static void FillCard(KdbCardRec c, CardBody b)
    {
        c.Name = b.Name; c.Content = b.Content ?? ""; c.SubjectId = b.SubjectId; c.Minites = b.Minites;
        c.ExamType = ExamTypes.ElementAtOrDefault(b.ExamType) ?? "Exam"; c.ExamDetail = b.ExamDetail;
    }

    static object CardItem(State s, UserRec u, KdbCardRec c) => new
    {
        c.Id, c.Name, c.Content, c.SubjectId, Subject = s.School(u.SchoolId)?.Subjects.FirstOrDefault(x => x.Id == c.SubjectId.ToString())?.Name ?? "",
        TotalValue = c.ExamDetail.Sum(d => d.Count * d.Score), c.Minites, c.CreatedOn, c.ExamType, c.Status, c.ExamDetail
    };

    static void MapExam(WebApplication app, State s)
    {
        app.MapGet("/Exam/GetExamCount", (HttpContext ctx) => Auth(ctx, s, u =>
        {
            var items = ExamsOf(s, u).Select(e => (e.ExamType, Status: Status(e, s.Sheet(e.Id, u.Id)))).ToList();
            int Count(string type, bool pending) => items.Count(i => i.ExamType == type && (i.Status == "Released") == pending);
            return Results.Json(new { PendingExamCount = Count("Exam", true), FinishExamCount = Count("Exam", false), PendingHwCount = Count("HomeWork", true), FinishHwCount = Count("HomeWork", false) });
        }));

        app.MapGet("/Exam/GetExamListBySubjectId/{subjectId}", (string subjectId, HttpContext ctx) => Auth(ctx, s, u =>
            Results.Json(ExamsOf(s, u).Where(e => e.SubjectId == subjectId).OrderByDescending(e => e.Releasedate).Select(e => ExamItem(s, e, u)))));

        app.MapGet("/Exam/GetExamListByType", (HttpContext ctx) => Auth(ctx, s, u =>
        {
            var types = Split(Q(ctx, "type")).Select(t => t == "Y" ? "Exam" : t == "P" ? "HomeWork" : null).ToList();
            var statuses = Split(Q(ctx, "status"));
            if (types.Contains(null) || statuses.Any(x => !ExamStatuses.Contains(x))) return Fail("无效的类型或状态");
            if (types.Count == 0) types = new() { "Exam", "HomeWork" };
            int.TryParse(Q(ctx, "pageno"), out var pageNo);
            int.TryParse(Q(ctx, "pagesize"), out var pageSize);
            var list = ExamsOf(s, u).Where(e => types.Contains(e.ExamType) && (statuses.Length == 0 || statuses.Contains(Status(e, s.Sheet(e.Id, u.Id)))))
                .OrderByDescending(e => e.Releasedate).ThenByDescending(e => e.Id).AsEnumerable();
            if (pageSize > 0) list = list.Skip((Math.Max(pageNo, 1) - 1) * pageSize).Take(pageSize);
            return Results.Json(list.Select(e => ExamItem(s, e, u)));
        }));

        app.MapGet("/Exam/AnswerQuestions/{examId}", (string examId, HttpContext ctx) => Auth(ctx, s, u =>
        {
            var e = ExamOf(s, u, examId);
            if (e == null) return Fail("考试不存在", 404);
            var a = SheetOf(s, e, u);
            var st = Status(e, a);
            var closed = st != "Released";
            return Results.Json(new
            {
                ExamId = e.Id.ToString(), ExamName = e.Name, AnswerId = a.Id.ToString(), Status = st, LimitSeconds = e.LimitMinutes * 60, a.UsedSeconds,
                TotalScore = closed ? Score(e, a) : 0, TotalValue = Total(e), Questions = e.Questions.Select(q => QuestionItem(e, q, a, u, closed))
            });
        }));

        app.MapGet("/Exam/GetSubjectIndicators", (HttpContext ctx) => Auth(ctx, s, u =>
            Results.Json((s.School(u.SchoolId)?.Subjects ?? new()).Select(x => new
            {
                Text = x.Name, Value = x.Id, ImagePath = Host(ctx) + x.Image,
                Indicator = ExamsOf(s, u).Any(e => e.SubjectId == x.Id && s.Sheet(e.Id, u.Id)?.Opened != true)
            }))));

        app.MapGet("/Exam/ExamStatistics", (HttpContext ctx) => Auth(ctx, s, u =>
        {
            var e = ExamOf(s, u, Q(ctx, "examId"));
            if (e == null) return Fail("考试不存在", 404);
            var total = Total(e);
            var scores = s.ClassStudents(e).Select(x => s.Sheet(e.Id, x.Id)).Where(a => Status(e, a) == "Marked").Select(a => Score(e, a)).ToList();
            return Results.Json(new
            {
                ExamId = e.Id, ExamName = e.Name, LimiteMin = e.LimitMinutes, TotalScore = total, AvgScore = scores.Count == 0 ? 0 : Math.Round(scores.Average(), 1),
                TotalNum = scores.Count, YxNum = scores.Count(x => x >= total * 0.85), JgNum = scores.Count(x => x >= total * 0.6 && x < total * 0.85), BjgNum = scores.Count(x => x < total * 0.6)
            });
        }));

        // The student's marked percentages in the subject, oldest first.
        app.MapGet("/Exam/GetScoreListBySubjectId/{subjectId}", (string subjectId, HttpContext ctx) => Auth(ctx, s, u =>
            Results.Json(ExamsOf(s, u).Where(e => e.SubjectId == subjectId).OrderBy(e => e.Releasedate)
                .Select(e => (e, a: s.Sheet(e.Id, u.Id))).Where(x => Status(x.e, x.a) == "Marked").Select(x => Percentage(x.e, x.a)))));

        app.MapPost("/Answer/SaveAnswer", (QuestionBody b, HttpContext ctx) => Auth(ctx, s, u => SaveOne(s, u, b) ?? Results.Json(true)));

        app.MapPost("/Answer/SaveAnswers", (SaveAnswersBody b, HttpContext ctx) => Auth(ctx, s, u =>
            (b?.Answers ?? new()).Select(q => SaveOne(s, u, q)).FirstOrDefault(r => r != null) ?? Results.Json(true)));

        // 交卷: the used time, then the sheet is closed and scored.
        app.MapGet("/Answer/SaveTotalScoreAndTime", (HttpContext ctx) => Auth(ctx, s, u =>
        {
            var a = s.Sheets.FirstOrDefault(x => x.Id.ToString() == Q(ctx, "id") && x.UserId == u.Id);
            if (a == null) return Fail("答题卡不存在", 404);
            var e = s.Exams.First(x => x.Id == a.ExamId);
            if (Status(e, a) != "Released") return Fail(a.Submitted ? "答题卡已提交" : "考试已经收卷，不能继续答题");
            if (int.TryParse(Q(ctx, "totalSeconds"), out var secs)) a.UsedSeconds = secs;
            a.Submitted = true;
            return Results.Json(true);
        }));

        app.MapGet("/Answer/SaveAnswerTime", (HttpContext ctx) => Auth(ctx, s, u =>
        {
            var a = s.Sheets.FirstOrDefault(x => x.Id.ToString() == Q(ctx, "id") && x.UserId == u.Id);
            if (a == null) return Fail("答题卡不存在", 404);
            if (Status(s.Exams.First(x => x.Id == a.ExamId), a) != "Released") return Fail("答题卡已关闭");
            if (!int.TryParse(Q(ctx, "seconds"), out var secs)) return Fail("无效的时间");
            a.UsedSeconds = secs;
            return Results.Json(true);
        }));

        app.MapGet("/Answer/ClearRemarkIndicator", (HttpContext ctx) => Auth(ctx, s, u =>
        {
            var e = ExamOf(s, u, Q(ctx, "id"));
            if (e == null) return Fail("考试不存在", 404);
            SheetOf(s, e, u).Opened = true;
            return Results.Json(true);
        }));

        app.MapPost("/Answer/Favourite", (FavouriteBody b, HttpContext ctx) => Auth(ctx, s, u =>
        {
            if (!int.TryParse(b?.Id, out var id) || !ExamsOf(s, u).Any(e => e.Questions.Any(q => q.Id == id))) return Fail("题目不存在", 404);
            u.Favourites.Remove(id);
            if (b.IsFavourite) u.Favourites.Add(id);
            return Results.Json(true);
        }));

        app.MapGet("/Answer/GetFavourites", (HttpContext ctx) => Auth(ctx, s, u =>
            Results.Json(ExamsOf(s, u).SelectMany(e => e.Questions.Where(q => u.Favourites.Contains(q.Id)).Select(q => (e, q)))
                .OrderByDescending(x => x.e.Releasedate).Select(x =>
                {
                    var a = s.Sheet(x.e.Id, u.Id);
                    var given = AnswerOf(a, x.q.Id);
                    return new
                    {
                        Id = x.q.Id.ToString(), IsFavourite = true, QuestionType = x.q.Type, x.q.Content, ExamName = x.e.Name, AnswerString = string.Join(",", given),
                        Answer = given, x.q.CorrectAnswer, Score = Points(x.q, a) ?? 0, SValue = x.q.Value,
                        Subject = s.School(x.e.SchoolId)?.Subjects.FirstOrDefault(y => y.Id == x.e.SubjectId)?.Name ?? "", x.q.Kps, ReleaseDate = x.e.Releasedate
                    };
                }))));

        app.MapPost("/Answer/UploadPicture", async (HttpContext ctx) =>
        {
            var u = CurrentUser(ctx, s);
            if (u == null) return Fail("未登录", 401);
            var file = (await ctx.Request.ReadFormAsync()).Files["Filedata"];
            if (file == null) return Fail("上传失败");
            using var ms = new MemoryStream();
            await file.CopyToAsync(ms);
            return Results.Json(StoreFile(s, ms.ToArray(), Path.GetExtension(file.FileName)));
        });

        app.MapPost("/Exam/CreateExam", (CardBody b, HttpContext ctx) => Auth(ctx, s, u =>
        {
            var error = CardError(s, u, b);
            if (error != null) return error;
            var c = new KdbCardRec { Id = s.KdbCards.Count == 0 ? 1 : s.KdbCards.Max(x => x.Id) + 1, UserId = u.Id, CreatedOn = DateTime.Now };
            FillCard(c, b);
            s.KdbCards.Add(c);
            return Results.Json(true);
        }));

        app.MapPost("/Exam/kdbEditExam", (CardBody b, HttpContext ctx) => Auth(ctx, s, u =>
        {
            var c = s.KdbCards.FirstOrDefault(x => x.Id == b?.Id && x.UserId == u.Id);
            if (c == null) return Fail("答题卡不存在", 404);
            if (c.Status != "Draft") return Fail("答题卡已提交，不能修改");
            var error = CardError(s, u, b);
            if (error != null) return error;
            FillCard(c, b);
            return Results.Json(true);
        }));

        app.MapGet("/Exam/GetKdbExamList", (HttpContext ctx) => Auth(ctx, s, u =>
            Results.Json(s.KdbCards.Where(c => c.UserId == u.Id).OrderByDescending(c => c.CreatedOn).Select(c => CardItem(s, u, c)))));

        // Sends a draft to the teachers of the representative's class, as a System notice.
        app.MapGet("/Exam/SendExam2Teacher/{examId}", (string examId, HttpContext ctx) => Auth(ctx, s, u =>
        {
            var c = s.KdbCards.FirstOrDefault(x => x.Id.ToString() == examId && x.UserId == u.Id);
            if (c == null) return Fail("答题卡不存在", 404);
            if (c.Status != "Draft") return Fail("答题卡已提交");
            c.Status = "Released";
            foreach (var t in s.Users.Where(x => x.Role == "Teacher" && x.SchoolId == u.SchoolId && x.ClassId == u.ClassId))
                s.Notify(t.Id, "System", "新答题卡", $"{u.FullName}提交了答题卡《{c.Name}》", DateTime.Now);
            return Results.Json(true);
        }));
    }
}
