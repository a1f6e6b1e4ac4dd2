using System.Net.Http.Json;
using Xamarin.Forms;
using Xunit;

namespace BrireRel.Tests;

/// <summary>Issue 8: the result page, its question details and 收藏.</summary>
public class ResultTests : AppTest
{
    /// <summary>Logs in and opens the result page of an exam on the list behind a home tile.</summary>
    string OpenResult(string tile, string exam, string account = "student1")
    {
        StartApp();
        LogIn(account);
        Run("tap " + tile);
        return TapAfter(exam);
    }

    /// <summary>The widths of the class statistics bars 优秀, 及格, 不及格.</summary>
    string Bars()
    {
        static IEnumerable<Element> All(Element e) => new[] { e }.Concat(e.LogicalChildren.SelectMany(All));
        var grid = All(Phone.CurrentPage).OfType<Grid>().First(g => g.Children.OfType<Label>().Any(l => l.Text == "全班考试成绩统计"));
        return string.Join(" ", grid.Children.OfType<BoxView>().Select(b => b.WidthRequest));
    }

    /// <summary>Answers an exam over HTTP as the account and hands it in.</summary>
    void Submit(string account, int examId, Dictionary<int, string[]> answers)
    {
        using var http = Session(account);
        http.PostAsJsonAsync("/Answer/SaveAnswers", new { Answers = answers.Select(a => new { ID = a.Key, Answer = a.Value }), AnswerAction = 0 }).Result.EnsureSuccessStatusCode();
        var sheet = http.GetFromJsonAsync<System.Text.Json.JsonElement>("/Exam/AnswerQuestions/" + examId).Result.GetProperty("AnswerId").GetString();
        http.GetAsync("/Answer/SaveTotalScoreAndTime?id=" + sheet + "&totalSeconds=600").Result.EnsureSuccessStatusCode();
    }

    [Fact]
    public void ResultPageShowsScoreClassStatisticsAndASquarePerQuestion()
    {
        Assert.Contains("[page] ExamResultPage", OpenResult("已结束的考试", "第一单元测验"));
        var screen = Screen();
        Assert.Contains("CustomPlotView pie 28 | 72", screen);
        Assert.Contains("\"72%\"", screen);
        Assert.Contains("Label \"总分： \"\nLabel \"72\"", screen);
        // student1 72 (及格), student2 98 (优秀).
        Assert.Equal("50 50 0", Bars());
        Assert.Contains("Label \"判断\"\nLabel \"得分: 0/20\"\nRelativeLayout *tap\n  Image Images/bg_question_wrong", screen);
        Assert.Contains("Label \"得分: 12/20\"\nRelativeLayout *tap\n  Image Images/bg_question_wrong_large\n  Label \"1\n12分\"", screen);
    }

    [Fact]
    public void ASquareOpensItsQuestionWithBothAnswersImagesAndScore()
    {
        OpenResult("已结束的考试", "第一单元测验");
        Assert.Contains("[page] ExamResultDetailPage", TapAfter("得分: 0/20"));
        var screen = Screen();
        Assert.Contains("两个负数相乘，积为负数。", screen);
        Assert.Contains("\"得分: 0/20\"", screen);
        Assert.Contains("\"3/5\"", screen);
        Assert.Contains("Label \"正确答案\"\nImage Images/circle_green\nLabel \"错\"\nLabel \"你的答案\"\nImage Images/circle_red\nLabel \"对\"", screen);

        Run("tap 后一题");
        screen = Screen();
        Assert.Contains("\"4/5\"", screen);
        Assert.Contains("\"得分: 20/20\"", screen);
        Assert.Contains("Image (StreamImageSource) *tap", screen);
        // The answer image opens on the drawing pad, which takes no strokes after the sheet is closed.
        Assert.Contains("[page] DrawingPadPage", Run("tap StreamImageSource"));
        Assert.Contains("Image (StreamImageSource)", Phone.Show());
        Assert.DoesNotContain("*draw", Phone.Show());

        Run("back", "tap 前一题", "tap 前一题");
        screen = Screen();
        Assert.Contains("\"2/5\"", screen);
        Assert.Contains("正确答案", screen);
    }

    [Fact]
    public void FavouriteOfAnExamQuestionGoesIntoTheIncorrectAnswerBook()
    {
        OpenResult("已结束的考试", "第一单元测验");
        TapAfter("得分: 12/20");
        Assert.Contains("[toast] Info: 消息: 已收藏到错题本", Run("tap 收藏"));
        Run("wait 3000", "back", "back", "back", "tap 错题本");
        // 203 was seeded as a favourite; 205 is the new one.
        Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(Phone.Show(), "row \\d: .*第一单元测验").Count);

        // Homework results have no 收藏.
        Run("back", "tap 已完成的作业");
        TapAfter("有理数作业");
        TapAfter("得分: 20/20");
        Assert.StartsWith("ExamResultDetailPage", Phone.Show());
        Assert.Equal(-1, Phone.Find("收藏"));
    }

    [Fact]
    public void StatisticsBandsAndRightOrWrongPerQuestion()
    {
        // 期中考试: eight objective questions of 10 and two subjective ones left empty (0, so the sheets are marked).
        // student1 70 (及格): 多选 right in any order, 判断 wrong; student2 60 (及格 at its edge): 606 wrong, 多选 only partly.
        Submit("student1", 6, new() { [601] = ["A"], [602] = ["B"], [603] = ["C"], [604] = ["B"], [605] = ["A"], [606] = ["B"], [607] = ["D", "A", "C"], [608] = ["错"] });
        Submit("student2", 6, new() { [601] = ["A"], [602] = ["B"], [603] = ["C"], [604] = ["B"], [605] = ["A"], [606] = ["C"], [607] = ["A", "C"], [608] = ["对"] });
        OpenResult("已结束的考试", "期中考试");
        var screen = Screen();
        Assert.Contains("CustomPlotView pie 30 | 70", screen);
        Assert.Equal("0 100 0", Bars());
        Assert.Contains("Label \"得分: 60/60\"", screen);
        Assert.Equal(7, System.Text.RegularExpressions.Regex.Matches(screen, "Images/bg_question_correct\n").Count);
        Assert.Contains("Label \"多选\"\nLabel \"得分: 10/10\"\nRelativeLayout *tap\n  Image Images/bg_question_correct\n", screen);
        Assert.Contains("Label \"判断\"\nLabel \"得分: 0/10\"\nRelativeLayout *tap\n  Image Images/bg_question_wrong\n", screen);
        Assert.Contains("Image Images/bg_question_wrong_large\n  Label \"1\n0分\"", screen);

        // Unanswered sheets are left out: on 古诗词作业 only student2's 96 counts (优秀).
        Run("back", "back", "tap 已完成的作业");
        TapAfter("古诗词作业");
        Assert.Contains("CustomPlotView pie 100 | 0", Phone.Show());
        Assert.Equal("100 0 0", Bars());
    }
}
