/*
 * Tests the incorrect-answer book and the answer cards through the app's screens, against the
 * in-memory service. StartWithBook logs in and adds questions to the book by calling the app's own
 * IExamService on the phone's loop. It then runs the loop until idle, so those calls finish before
 * any page opens. Pickers are driven by element number through Pick, rows are counted with Rows,
 * and At reads one element's line. Assertions therefore depend on the order of elements on each
 * page.
 */
using BrireRel.Repository.Abstract;
using Autofac;
using Xunit;

namespace BrireRel.Tests;

/// <summary>The incorrect-answer book (错题本) and the class representative's answer cards.</summary>
public class BookTests : AppTest
{
    /// <summary>Logs student1 in and puts more questions into his book (203 is seeded) through the app's service.</summary>
    void StartWithBook(params string[] ids)
    {
        StartApp();
        LogIn();
        // The service comes from the app's own Autofac container, so the favourites go through the
        // same code path the app uses.
        var service = AppContainer.Container.Resolve<IExamService>();
        foreach (var id in ids)
            Phone.Loop.Post(async () => await service.UpdateFavourite(id, true));
        Phone.RunUntilIdle();
    }

    /// <summary>
    /// The index is an item position within the picker found by its label text.
    /// </summary>
    string Pick(string picker, int index) => Run($"pick {Phone.Find(picker)} {index}");

    /// <summary>The line of element n on the screen, without its number.</summary>
    string At(int n) => Phone.Show().Split('\n').Select(l => l.Trim()).First(l => l.StartsWith($"[{n}] ")).Substring($"[{n}] ".Length);

    [Fact]
    public void TheBookListsTheSavedQuestionsWithTheirDateExamAndKnowledge()
    {
        StartWithBook();
        Assert.Contains("[page] IncorrectAnswerListPage", Run("tap 错题本"));
        var screen = Phone.Show();
        Assert.Contains("row 0: image Images/date_bg | 9月 | 15 | 第一单元测验 | 有理数 | 周二 08:00", screen);
        // Only the seeded question 203 is in the book, so there is a single row.
        Assert.Equal(1, Rows(screen));
    }

    [Fact]
    public void TheSubjectAndKnowledgePickersFilterTheListTheirFirstItemsMeanAll()
    {
        // With 301, 204 and 101 added to the seeded 203, the list starts with four rows.
        StartWithBook("301", "204", "101");
        Run("tap 错题本");
        Assert.Equal(4, Rows(Phone.Show()));
        // Subject item 1 leaves one row (古诗词作业), and item 2 leaves three.
        Pick("[科目]", 1);
        var screen = Phone.Show();
        Assert.Equal(1, Rows(screen));
        Assert.Contains("古诗词作业", screen);
        Pick("[科目]", 2);
        Assert.Equal(3, Rows(Phone.Show()));
        // The two pickers combine. Knowledge item 1 under subject item 2 leaves nothing, and the
        // same knowledge item under subject 0 still leaves one row. Knowledge item 0 then gives
        // all four rows back, so the first item of each picker means no filter.
        Pick("[知识点]", 1);
        Assert.Equal(0, Rows(Phone.Show()));
        Pick("[科目]", 0);
        screen = Phone.Show();
        Assert.Equal(1, Rows(screen));
        Assert.Contains("古诗词作业", screen);
        Pick("[知识点]", 0);
        Assert.Equal(4, Rows(Phone.Show()));
    }

    [Fact]
    public void TheDetailShowsTheQuestionAnswersAndImagesAndMovesThroughTheList()
    {
        StartWithBook("204");
        Run("tap 错题本");
        // TapAfter taps the element just after the row text, which is the row's grid, and that
        // opens the detail.
        Assert.Contains("[page] IncorrectAnswerDetailPage", TapAfter("第一单元测验"));
        var screen = Phone.Show();
        Assert.Contains("Label \"判断\"", screen);
        Assert.Contains("Label \"1/2\"", screen);
        Assert.Contains("两个负数相乘，积为负数。", screen);
        // The green circle marks the correct answer 错, and the red one marks the student's answer
        // 对.
        Assert.Matches("正确答案\"\\s+\\[\\d+\\] Image Images/circle_green\\s+\\[\\d+\\] Label \"错\"", screen);
        Assert.Matches("你的答案\"\\s+\\[\\d+\\] Image Images/circle_red\\s+\\[\\d+\\] Label \"对\"", screen);
        Run("tap 后一题");
        screen = Phone.Show();
        Assert.Contains("Label \"填空\"", screen);
        Assert.Contains("Label \"2/2\"", screen);
        // The question's own picture comes from the server.
        Assert.Contains("(image " + ServerUrl + "/Files/numberline.png)", screen);
        // 后一题 on the last question stays at 2/2.
        Run("tap 后一题");
        Assert.Contains("Label \"2/2\"", Phone.Show());
        // The student's answer image opens the drawing pad, read-only.
        Assert.Contains("[page] DrawingPadPage", Run("tap " + Phone.Find("Image (StreamImageSource)")));
        // The pad opened from the book shows no delete icon.
        Assert.DoesNotContain("icon_delete", Phone.Show());
        Run("back", "tap 前一题");
        Assert.Contains("Label \"1/2\"", Phone.Show());
    }

    [Fact]
    public void MasteredTakesTheQuestionOutOfTheBookOnTheServerAndTheList()
    {
        StartWithBook("301");
        Run("tap 错题本");
        Pick("[科目]", 2);
        TapAfter("第一单元测验");
        // 已掌握 must drop the question both from the server and from the list that back returns to.
        Run("tap 已掌握", "back");
        var screen = Phone.Show();
        Assert.Equal(0, Rows(screen));
        Pick("[科目]", 0);
        Assert.DoesNotContain("第一单元测验", Phone.Show());
        Run("back");
        // Reopening the book loads it again, and only the 古诗词作业 row is left, so the removal held
        // on the server.
        Run("tap 错题本");
        screen = Phone.Show();
        Assert.Equal(1, Rows(screen));
        Assert.Contains("古诗词作业", screen);
    }

    string OpenCards()
    {
        StartWithBook();
        // The path to the card list goes through the 数学 subject of the term statistics.
        Run("tap 个人成绩学期统计", "tap 数学");
        return Run("tap 新建答题卡");
    }

    [Fact]
    public void TheCardListShowsTheSubjectsDraftsAndSubmittingOneTakesItsButtons()
    {
        Assert.Contains("[page] CreateAnswerCardListPage", OpenCards());
        var screen = Phone.Show();
        Assert.Contains("row 0: image Images/date_bg | 12月 | 5 | 第二单元答题卡 | 周六 10:00 | 编辑 | 提交", screen);
        Assert.Equal(1, Rows(screen));
        // Left with the hardware back, the first list no longer answers the buttons: one send only.
        Run("back", "tap 新建答题卡");
        // Only the second list's 提交 is tapped. A single toast and no 答题卡已提交 show that the list
        // left with back did not also react.
        var printed = Run("tap " + Phone.Find("\"提交\""));
        Assert.Contains("[toast] Success: 消息: 答题卡已经提交给老师", printed);
        Assert.DoesNotContain("答题卡已提交", printed);
        Assert.DoesNotContain("\"编辑\"", Phone.Show());
        // After the wait, a reopened list shows the card with neither 提交 nor 编辑.
        Run("wait 3000", "back", "tap 新建答题卡");
        screen = Phone.Show();
        Assert.Contains("第二单元答题卡 | 周六 10:00", screen);
        Assert.DoesNotContain("\"提交\"", screen);
    }

    /// <summary>Types into the entry offset places after a label.</summary>
    string TypeAfter(string label, string text, int offset = 1) => Run($"type {Phone.Find(label) + offset} {text}");

    [Fact]
    public void ANewCardIsCheckedTotalledAndSavedIntoTheList()
    {
        OpenCards();
        Assert.Contains("[page] CreateAnswerCardPage", Run("tap 添加"));
        // The checks come in order: the name, then that at least one question row exists, then a
        // row's count and score. Each message is followed by a 3000 ms wait before the next step.
        Assert.Contains("请输入考试名称", Run("tap 保存"));
        Run("wait 3000");
        TypeAfter("名称:", "期末答题卡");
        TypeAfter("描述:", "复习");
        // The hours entry is two elements after 计时:. The three taps near 小时 must leave their field
        // at 1, as the last assertion checks.
        TypeAfter("计时:", "1", 2);
        TapAfter("小时", 3);
        TapAfter("小时", 3);
        TapAfter("小时", 1);
        Assert.Contains("请输入题目数量和分值", Run("tap 保存"));
        Run("wait 3000", "tap 添加题型");
        // 单选: 2 questions by +, no score yet.
        TapAfter("Label \"题目数量:\"", 3);
        TapAfter("Label \"题目数量:\"", 3);
        Assert.Contains("题目数量或分值不能为0", Run("tap \"添加\""));
        Run("wait 3000");
        TypeAfter("Label \"每题分值:\"", "5", 2);
        Run("tap \"添加\"", "tap 添加题型");
        // Picker item 3 is 填空, as the second row shows.
        Pick("NoBorderPicker", 3);
        TypeAfter("Label \"题目数量:\"", "4", 2);
        TypeAfter("Label \"每题分值:\"", "3", 2);
        Run("tap \"添加\"");
        var screen = Phone.Show();
        // Each row's total is count times score, 2×5=10 and 4×3=12, and 总分 is their sum, 22.
        Assert.Contains("单选 | 题目数量: | 2 | 每题分值: | 5 | 共10分", screen);
        Assert.Contains("填空 | 题目数量: | 4 | 每题分值: | 3 | 共12分", screen);
        Assert.Matches("总分\"\\s+\\[\\d+\\] Label \"22\"", screen);
        // Editing the 单选 row changes it in place; deleting the 填空 row drops its points.
        Run("tap " + (Phone.Find("单选 | 题目数量") + 2));
        TypeAfter("Label \"题目数量:\"", "3", 2);
        Run("tap \"添加\"");
        Run("tap " + (Phone.Find("填空 | 题目数量") + 1));
        screen = Phone.Show();
        Assert.Contains("单选 | 题目数量: | 3 | 每题分值: | 5 | 共15分", screen);
        Assert.DoesNotContain("填空 |", screen);
        Assert.Matches("总分\"\\s+\\[\\d+\\] Label \"15\"", screen);
        Assert.Contains("[page] CreateAnswerCardListPage", Run("tap 保存"));
        Assert.Contains("期末答题卡", Phone.Show());
        // The first 编辑 on the list opens the new card, which is therefore listed ahead of the
        // seeded one.
        Run("tap " + Phone.Find("\"编辑\""));
        screen = Phone.Show();
        Assert.Contains("BorderEntry [] \"期末答题卡\"", screen);
        Assert.Contains("BorderEntry [] \"复习\"", screen);
        // The saved hours and minutes come back as 1 in the entries two elements after 计时: and
        // after 小时.
        Assert.Equal("BorderEntry [] \"1\"", At(Phone.Find("计时:") + 2));
        Assert.Equal("BorderEntry [] \"1\"", At(Phone.Find("小时") + 2));
    }

    [Fact]
    public void EditOpensTheCardWithItsValuesAndSavesTheChange()
    {
        OpenCards();
        Run("tap " + Phone.Find("\"编辑\""));
        var screen = Phone.Show();
        Assert.Contains("BorderEntry [] \"第二单元答题卡\"", screen);
        Assert.Contains("BorderEntry [] \"课堂练习\"", screen);
        // The seeded card opens with its name, its description, 40 minutes and a 问答 row of
        // 2×25=50, inside a total of 100.
        Assert.Contains("BorderEntry [] \"40\"", screen);
        Assert.Contains("问答 | 题目数量: | 2 | 每题分值: | 25 | 共50分", screen);
        Assert.Matches("总分\"\\s+\\[\\d+\\] Label \"100\"", screen);
        TypeAfter("名称:", "第二单元答题卡（改）");
        Assert.Contains("[page] CreateAnswerCardListPage", Run("tap 保存"));
        screen = Phone.Show();
        Assert.Contains("第二单元答题卡（改） | 周六 10:00 | 编辑 | 提交", screen);
        // The changed name replaces the existing row rather than adding a second one.
        Assert.Equal(1, Rows(screen));
    }
}
