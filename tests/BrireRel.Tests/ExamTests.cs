using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Xunit;

namespace BrireRel.Tests;

/// <summary>Issue 7: taking an exam (期中考试 on the answer card, 有理数练习 one question at a time), 交卷 and scoring.</summary>
public class ExamTests : AppTest
{
    HttpClient _http;

    /// <summary>The service as another device of the account sees it.</summary>
    HttpClient Http() => _http ??= Session();

    JsonElement Sheet(int examId) => Http().GetFromJsonAsync<JsonElement>("/Exam/AnswerQuestions/" + examId).Result;

    string Answer(int examId, int question) => string.Join(",", Sheet(examId).GetProperty("Questions").EnumerateArray()
        .Single(q => q.GetProperty("ID").GetInt32() == question).GetProperty("Answer").EnumerateArray().Select(a => a.GetString()));

    void Save(params (int Id, string[] Answer)[] answers) => Http().PostAsJsonAsync("/Answer/SaveAnswers",
        new { Answers = answers.Select(a => new { ID = a.Id, a.Answer }), AnswerAction = 0 }).Result.EnsureSuccessStatusCode();

    /// <summary>Taps an option: on the answer card, of the row numbered so.</summary>
    string Choose(string option, int row = 0) =>
        Run("tap " + (row == 0 ? Phone.Find("Label \"" + option + "\"") : Phone.Find("Label \"" + row + "\"") + 1 + 3 * "ABCDE".IndexOf(option)));

    string OpenPractice()
    {
        StartApp();
        LogIn();
        Run("tap 个人成绩学期统计", "tap 数学");
        return TapAfter("有理数练习");
    }

    string OpenMidterm()
    {
        if (Phone == null) { StartApp(); LogIn(); }
        while (!Phone.Show().StartsWith("HomePage")) Run("tap 返回");
        Run("tap 待参加的考试");
        return TapAfter("期中考试");
    }

    [Fact]
    public void OpeningShowsTheQuestionsAndTheCardGroupsByType()
    {
        Assert.Contains("[page] ExamDetailPage", OpenPractice());
        var screen = Phone.Show();
        Assert.Contains("Label \"有理数练习\"", screen);
        Assert.Contains("Label \"单选\"", screen);
        Assert.Contains("Label \"1/5\"", screen);
        Assert.Contains("WebView \"2 的倒数是（ ） A. 2 B. −2 C. 1/2 D. −1/2\"", screen);
        Run("tap 后一题", "tap 后一题", "tap 后一题");
        // Every picture of the html is fetched from the service.
        Assert.Contains($"(image {ServerUrl}/Files/point-a.png) (image {ServerUrl}/Files/point-b.png)", Phone.Show());

        Assert.Contains("[page] AnswerCardPage", OpenMidterm());
        var pages = new List<string>();
        for (var i = 0; i < 7; i++)
        {
            screen = Phone.Show();
            var lines = screen.Split('\n');
            var title = Array.FindIndex(lines, l => l.Contains("我的答题卡"));
            pages.Add(lines[title + 1].Split('"')[1] + " " + lines[title + 2].Split('"')[1] + " " + lines.Count(l => l.Contains("Label \"A\"") || l.Contains("Label \"对\"") || l.Contains("手写输入")));
            Run("tap 后一题");
        }
        // Five rows a page, one group a type; past the last page it stays there.
        Assert.Equal(new[] { "单选 1/6 5", "单选 2/6 1", "多选 3/6 1", "判断 4/6 1", "填空 5/6 1", "问答 6/6 1", "问答 6/6 1" }, pages);
        Assert.Contains("[alert] 考试: 这已经是最后一页", Run("show"));
    }

    [Fact]
    public void ChoicesAreSavedOnMovingAndShownOnReopening()
    {
        OpenPractice();
        Choose("B");
        Choose("C");    // 单选: C takes B's place
        Run("tap 后一题");
        Assert.Equal("C", Answer(10, 1001));
        Choose("D"); Choose("A"); Choose("C");
        Run("tap 前一题");
        Assert.Equal("A,C,D", Answer(10, 1002));
        Run("tap 后一题", "tap 后一题");
        Choose("错");
        Choose("对");
        Run("tap 后一题");
        Assert.Equal("对", Answer(10, 1003));

        Run("tap 返回");
        TapAfter("有理数练习");
        Assert.Contains("Image Images/circle_green\n  Label \"C\"", Screen());
        Run("tap 后一题");
        Assert.Equal(3, Screen().Split('\n').Count(l => l.Contains("circle_green")));
    }

    [Fact]
    public void PhotoAndHandwritingAnswersAreUploadedAndAdded()
    {
        OpenPractice();
        Run("tap 后一题", "tap 后一题", "tap 后一题");
        Assert.Contains("[picked photo]", Run("tap 选择图片"));
        Assert.Contains("Image (StreamImageSource) *tap", Phone.Show());
        Run("tap 后一题");
        var photo = Answer(10, 1004);
        Assert.StartsWith("/Files/", photo);
        Assert.Equal(HttpStatusCode.OK, Http().GetAsync(photo).Result.StatusCode);

        Assert.Contains("[page] DrawingPadPage", Run("tap 手写输入"));
        Run("draw DrawingView 10,10 50,50 90,20");
        Assert.Contains("DrawingView 1 strokes", Phone.Show());
        Assert.Contains("[page] ExamDetailPage", Run("tap 保存"));
        Assert.Contains("Image (StreamImageSource) *tap", Phone.Show());
        // An existing drawing opens for viewing, and is deleted there.
        Run("tap StreamImageSource");
        Assert.Contains("Image Images/icon_delete *tap", Phone.Show());
        Run("tap icon_delete");
        Assert.DoesNotContain("StreamImageSource", Phone.Show());
        Run("tap 前一题");
        Assert.Equal("", Answer(10, 1005));

        // On the answer card, a drawing shows as a thumbnail of its row too.
        OpenMidterm();
        Run("tap 后一题", "tap 后一题", "tap 后一题", "tap 后一题", "tap 手写输入", "draw DrawingView 1,1 30,30");
        var saved = Run("tap 保存");
        Assert.DoesNotContain("[alert]", saved);
        Assert.Contains("Image (StreamImageSource) *tap", Phone.Show());
    }

    [Fact]
    public void PhotosPickedWhileTheThumbnailsLoadAreEachShownOnce()
    {
        // Saved pictures the phone fetches from the service, so the thumbnails load a while.
        Save((609, new[] { "angle", "triangle", "cat", "numberline", "rectangle", "school" }.Select(n => "/Files/" + n + ".png").ToArray()));
        OpenMidterm();
        Run("tap 后一题", "tap 后一题", "tap 后一题", "tap 后一题");
        // 选择图片 tapped twice: the second photo comes while the first one's thumbnails load.
        var pick = (Xamarin.Forms.IButtonController)Phone.CurrentPage.Descendants().OfType<Xamarin.Forms.Button>().First(b => b.Text == "选择图片");
        Phone.Loop.Post(() => { pick.SendClicked(); pick.SendClicked(); });
        Assert.DoesNotContain("[crash]", Phone.RunUntilIdle());
        Assert.Equal(8, Phone.Show().Split('\n').Count(l => l.Contains("StreamImageSource")));
    }

    [Fact]
    public void AnswerSheetMarksAnsweredAndGoesBackToTheQuestion()
    {
        OpenMidterm();
        Choose("A", 2);
        Assert.Contains("[page] AnswerSheetPage", Run("tap 我的答题卡"));
        var squares = Phone.Show().Split('\n').Where(l => l.Contains("Images/rectangle_")).Select(l => l.Contains("blue") ? 1 : 0);
        Assert.Equal(new[] { 0, 1, 0, 0, 0, 0, 0, 0, 0, 0 }, squares);
        Assert.Contains("[page] AnswerCardPage", Run("tap " + Phone.Find("Label \"6\"")));
        var screen = Phone.Show();
        Assert.Contains("Label \"2/6\"", screen);
        Assert.Contains("Label \"6\"", screen);
    }

    [Fact]
    public void SubmittingAsksAboutUnansweredThenClosesTheSheet()
    {
        Save((1002, new[] { "A", "C", "D" }), (1003, new[] { "错" }), (1004, new[] { "/Files/numberline.png" }), (1005, new[] { "/Files/angle.png" }));
        OpenPractice();
        Run("tap 我的答题卡");
        Assert.Contains("[alert] 交卷: 你还有题目没有答题， 确定要提交吗？ [确定] [取消]", Run("tap 交卷"));
        Run("answer 取消");
        Assert.StartsWith("AnswerSheetPage", Phone.Show());
        Assert.Equal("Released", Sheet(10).GetProperty("Status").GetString());

        TapAfter("Label \"单选\"");
        Choose("C");
        Run("tap 我的答题卡");
        var submitted = Run("tap 交卷");
        Assert.DoesNotContain("[alert]", submitted);
        Assert.Contains("[page] SubjectDetailPage", submitted);
        Assert.Contains("12月 | 10 | 有理数练习 | 周四 16:00 | 已提交", Phone.Show());
        var sheet = Sheet(10);
        Assert.Equal("Submitted", sheet.GetProperty("Status").GetString());
        Assert.Equal("C", Answer(10, 1001));

        // Reopened, nothing takes an answer any more.
        TapAfter("有理数练习");
        Assert.DoesNotContain("RelativeLayout *tap", Phone.Show());
        Run("tap 后一题", "tap 后一题", "tap 后一题");
        var screen = Phone.Show();
        Assert.Contains("Button \"手写输入\" *tap (disabled)", screen);
        Assert.Contains("Button \"选择图片\" *tap (disabled)", screen);
        Run("tap 我的答题卡");
        Assert.DoesNotContain("交卷", Phone.Show());
    }

    [Fact]
    public void OnlyChangedAnswersAreSaved()
    {
        OpenPractice();
        Choose("C");
        Run("tap 后一题");
        // Another device changes the saved answer; moving on without a change here leaves it.
        Save((1001, new[] { "B" }));
        Choose("A");
        Run("tap 前一题", "tap 后一题");
        Assert.Equal("B", Answer(10, 1001));
        Assert.Equal("A", Answer(10, 1002));
        Choose("D");
        Run("tap 前一题");
        Assert.Equal("A,D", Answer(10, 1002));

        // The answer card saves its pages the same way.
        OpenMidterm();
        Choose("A", 1);
        Run("tap 后一题");
        Save((601, new[] { "B" }));
        Run("tap 前一题");
        Assert.Equal("B", Answer(6, 601));
    }

    [Fact]
    public void UsedTimeIsKeptAndTheCountdownSubmitsOnTimeOut()
    {
        var id = Sheet(6).GetProperty("AnswerId").GetString();
        Http().GetAsync("/Answer/SaveAnswerTime?id=" + id + "&seconds=2300").Result.EnsureSuccessStatusCode();
        OpenMidterm();
        Run("back");
        // Leaving, by the hardware back too, adds the time spent on the phone to the time used
        // before and stops the countdown.
        Assert.InRange(Sheet(6).GetProperty("UsedSeconds").GetInt32(), 2300, 2330);
        Assert.DoesNotContain("时间到", Run("wait 500000"));

        TapAfter("期中考试");
        Choose("A", 1);
        // Some 400 seconds left of 45 minutes: the warning within 6 minutes left, the submit at none.
        Assert.Contains("秒的答题时间，请检查答题卡是否填写完毕", Run("wait 60000"));
        var timeout = Run("wait 360000");
        Assert.Contains("时间到，答题卡将自动提交！", timeout);
        Assert.Contains("[page] ExamListWithTypePage", timeout);
        Assert.DoesNotContain("期中考试", Phone.Show());
        var sheet = Sheet(6);
        Assert.Equal("Marked", sheet.GetProperty("Status").GetString());
        Assert.Equal(10, sheet.GetProperty("TotalScore").GetDouble());
    }
}
