using System.Text.RegularExpressions;
using BrireRel.Helpers;
using BrireRel.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace BrireRel.Tests;

public class SubjectTests : AppTest
{
    static bool HasDot(string screen, string subject) =>
        Regex.IsMatch(screen, "\"" + subject + "\"\\s*\\n\\s*\\[\\d+\\] Image Images/icon_dot");

    [Fact]
    public void SubjectTilesDotUnopenedExamsAndSubmittingShowsSubmitted()
    {
        StartApp();
        LogIn();
        Run("tap 个人成绩学期统计");
        var tiles = Phone.Show();
        Assert.StartsWith("SubjectListPage", tiles);
        Assert.Contains("Label \"初一(1)班\"", tiles);
        Assert.True(HasDot(tiles, "英语") && HasDot(tiles, "数学"));

        Assert.Contains("[page] SubjectDetailPage", Run("tap 英语"));
        Assert.Contains("icon_dot | 12月 | 1 | 词汇作业", Phone.Show());
        Assert.Contains("[page] AnswerCardPage", TapAfter("词汇作业"));
        Run("tap 我的答题卡", "tap 交卷", "answer 确定");
        // Back on the subject: the row shows 已提交 and its dot is gone.
        Assert.Contains("image Images/date_bg | 12月 | 1 | 词汇作业 | 周二 16:00 | 已提交", Phone.Show());

        Run("back", "back", "tap 个人成绩学期统计");
        tiles = Phone.Show();
        Assert.False(HasDot(tiles, "英语"));
        Assert.True(HasDot(tiles, "数学"));
    }

    [Fact]
    public void SubjectDetailChartsScoresGroupsByMonthAndOffersCardsToTheKdbOnly()
    {
        StartApp();
        LogIn();
        Run("tap 个人成绩学期统计", "tap 数学");
        var screen = Phone.Show();
        // The marked percentages, oldest first: 有理数作业 95%, 第一单元测验 72%.
        Assert.Contains("CustomPlotView line (1,95) (2,72)", screen);
        var months = Regex.Matches(screen, "group: (\\S+)").Select(m => m.Groups[1].Value);
        Assert.Equal(new[] { "2026年12月", "2026年11月", "2026年10月", "2026年9月" }, months);
        Assert.Contains("9月 | 15 | 第一单元测验 | 周二 08:00 | 正确率 | 72%", screen);
        Assert.Contains("10月 | 20 | 方程作业 | 周二 16:00 | 已提交", screen);
        Assert.Contains("Button \"新建答题卡\"", screen);

        Run("back", "tap 英语");
        screen = Phone.Show();
        Assert.Contains("10月 | 12 | 语法小测 | 周一 09:00 | 已收卷", screen);
        Assert.DoesNotContain("新建答题卡", screen);
    }

    [Fact]
    public void AThirdGroupOfSubjectTilesStartsBelowTheSecond()
    {
        // student4's school has 13 subjects: two full groups of six and one tile of a third.
        StartApp();
        LogIn("student4");
        Run("tap 个人成绩学期统计");
        static IEnumerable<Element> All(Element e) => new[] { e }.Concat(e.LogicalChildren.SelectMany(All));
        var tiles = All(Phone.CurrentPage).OfType<Frame>().Where(f => All(f).OfType<Label>().Any()).ToList();
        Assert.Equal(13, tiles.Count);
        Assert.True(tiles[12].Y > tiles.Take(12).Max(f => f.Bounds.Bottom));
    }

    [Fact]
    public void ExamListPagesThirtyAtATimeAsTheLastRowAppears()
    {
        // student3's class has 31 pending homework items, one a day from 15 Nov back to 16 Oct.
        StartApp();
        LogIn("student3");
        Run("tap 待参加的作业");
        var screen = Phone.Show();
        Assert.Equal(30, Rows(screen));
        Assert.DoesNotContain("周练1 |", screen);

        Run("swipe ListView up");
        screen = Phone.Show();
        Assert.Equal(31, Rows(screen));
        // The second page's item joins October's group from the first page, at its end.
        Assert.Equal(new[] { "2026年11月", "2026年10月" }, Regex.Matches(screen, "group: (\\S+)").Select(m => m.Groups[1].Value));
        Assert.Contains("row 15: image Images/date_bg | image Images/icon_dot | 10月 | 16 | 周练1 |", screen);

        // A short page was the last: scrolling again fetches nothing and repeats no row.
        var model = (ExamListWithTypeViewModel)Phone.CurrentPage.BindingContext;
        Assert.True(model.IsLoadedAllItems);
        Run("swipe ListView up");
        Assert.Equal(31, Rows(Phone.Show()));
        Assert.Equal(31, model.ExamItemList.Count);

        // 交卷 reloads the list, which no longer holds the submitted item.
        TapAfter("周练31");
        Run("tap 对", "tap 我的答题卡", "tap 交卷");
        screen = Phone.Show();
        Assert.Empty(Phone.Crashes);
        Assert.Equal(30, Rows(screen));
        Assert.Equal(new[] { "2026年11月", "2026年10月" }, Regex.Matches(screen, "group: (\\S+)").Select(m => m.Groups[1].Value));
        Assert.DoesNotContain("周练31 |", screen);
    }

    [Fact]
    public void TappingAnExamRoutesByItsStatusAndType()
    {
        StartApp();
        LogIn();
        Run("tap 已结束的考试");
        // Freezed: the collected alert, no page.
        Assert.Contains("[alert] 考试: " + ConstantValue.ALERT_ERROR_EXAM_COLLECTED, TapAfter("语法小测"));
        Run("answer 确定");
        Assert.StartsWith("ExamListWithTypePage", Phone.Show());
        Assert.Contains("[page] ExamResultPage", TapAfter("第一单元测验"));   // Marked
        Run("back", "back", "tap 已完成的作业");
        Assert.Contains("[page] ExamResultPage", TapAfter("古诗词作业"));    // NotAnswer
        Run("back", "back", "tap 个人成绩学期统计", "tap 数学");
        Assert.Contains("[page] ExamDetailPage", TapAfter("有理数练习"));    // a practice
        Run("back");
        Assert.Contains("[page] AnswerCardPage", TapAfter("几何作业"));      // homework
        Run("back");
        Assert.DoesNotContain("icon_dot | 12月 | 8 | 几何作业", Phone.Show());

        // An exam that can't be loaded opens nothing, and the list takes taps again.
        Server.StopAsync().Wait();
        Assert.Contains(ConstantValue.ALERT_ERROR_NETWORK, TapAfter("几何作业") + Run("wait 3000", "wait 3000"));
        var screen = Phone.Show();
        Assert.StartsWith("SubjectDetailPage", screen);
        Assert.DoesNotContain("ActivityIndicator running", screen);
        Assert.Empty(Phone.Crashes);
    }

    [Fact]
    public void WithTheServerGoneTheSubjectListToastsAndStaysEmpty()
    {
        StartApp();
        LogIn();
        Server.StopAsync().Wait();
        Assert.Contains(ConstantValue.ALERT_ERROR_NETWORK, Run("tap 个人成绩学期统计", "wait 3000"));
        var screen = Phone.Show();
        Assert.StartsWith("SubjectListPage", screen);
        Assert.DoesNotContain("ExtendedLabel", screen);
        Assert.Empty(Phone.Crashes);
    }
}
