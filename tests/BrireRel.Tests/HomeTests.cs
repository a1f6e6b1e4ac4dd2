using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace BrireRel.Tests;

public class HomeTests : AppTest
{
    static readonly string[] Tiles = { "待参加的考试", "已结束的考试", "待参加的作业", "已完成的作业" };

    /// <summary>A session of its own on the service.</summary>
    HttpClient Session(string account = "student1")
    {
        var http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(ServerUrl) };
        http.PostAsJsonAsync("/ApiAccount/Login", new { AccountName = account, Password = "123456" }).Result.EnsureSuccessStatusCode();
        return http;
    }

    static JsonElement Get(HttpClient http, string path) => JsonDocument.Parse(http.GetStringAsync(path).Result).RootElement;

    static int Count(string screen, string tile) => int.Parse(Regex.Match(screen, "Label \"(\\d+)\"\\s+\\[\\d+\\] Label \"" + tile + "\"").Groups[1].Value);

    static int Rows(string screen) => Regex.Matches(screen, @"row \d+:").Count;

    string Home()
    {
        StartApp();
        LogIn();
        return Phone.Show();
    }

    /// <summary>The list opened by a tile once loaded (the page loads it off the main loop).</summary>
    string OpenList(string tile)
    {
        var screen = Run("tap " + tile, "show");
        for (int i = 0; i < 50 && (screen.Contains("ActivityIndicator running") || !screen.Contains("group:")); i++)
            screen = Run("wait 100", "show");
        return screen;
    }

    [Fact]
    public void EachCountOpensTheListOfWhatItCounts()
    {
        var home = Home();
        // The seed gives the class 9 exams and homework (the practice is not counted).
        Assert.Equal(9, Tiles.Sum(t => Count(home, t)));
        foreach (var tile in Tiles)
        {
            var list = OpenList(tile);
            Assert.Contains("ExamListWithTypePage\n[1] StackLayout *tap\n  [2] Image Images/arrow_left\n  [3] Label \"返回\"\n[4] Label \"" + tile + "\"", list);
            Assert.Equal(Count(home, tile), Rows(list));
            Run("back");
        }
    }

    [Fact]
    public void TilesOpenTheSubjectsAndTheIncorrectAnswerBook()
    {
        Home();
        Assert.Contains("[page] SubjectListPage", Run("tap 个人成绩学期统计"));
        Assert.Contains("[page] IncorrectAnswerListPage", Run("back", "tap 错题本"));
    }

    [Fact]
    public void UnreadExamNoticesShowOnHomeAndOpenTheMessages()
    {
        var home = Home();
        var unread = Get(Session(), "/Message/GetMessages?status=UnRead&type=Exam").GetArrayLength();
        Assert.True(unread > 0);
        Assert.Equal(unread, Rows(home));
        Assert.Contains("row 0:   新练习", home);
        Assert.Contains("[7] RelativeLayout *tap", home);
        Assert.Contains("[page] MessagePage", Run("tap 7"));
        // Also from the side panel's message icon.
        Assert.Contains("[page] MessagePage", Run("back", "tap 1", "tap icon_alert_orange"));
    }

    [Fact]
    public void TappingAMessageMarksItReadAndHomeDropsIt()
    {
        var home = Home();
        var screen = Run("tap 1", "tap icon_alert_orange", "show");
        Assert.Contains("[4] Label \"我的消息\"", screen);
        Assert.Equal(10, Rows(screen));
        Assert.Contains("row 0: image Images/icon_alert_orange_dot | 新练习 | 数学练习《有理数练习》已发布 | 2026-12-10 16:00", screen);
        Assert.Contains("row 9: image Images/icon_alert_orange | 新作业", screen);

        screen = Run("tap 8", "show");
        Assert.Contains("row 0: image Images/icon_alert_orange | 新练习", screen);
        var read = Get(Session(), "/Message/GetMessages?status=Read&type=").EnumerateArray().Select(m => m.GetProperty("Title").GetString()).ToList();
        Assert.Contains("新练习", read);
        Assert.Equal(Rows(home) - 1, Rows(Run("back", "show")));
    }

    [Fact]
    public void HomeAndTheSidePanelShowWhoLoggedInLast()
    {
        Home();
        Run("tap 1", "tap 退出", "answer 好的");
        LogIn("student2");
        var screen = Run("tap 1", "show");
        Assert.Contains("[2] Label \"张华\" (covered)", screen);
        Assert.Contains("Label \"张华(20260102)\"", screen);
        Assert.DoesNotContain("李明", screen);
    }

    [Fact]
    public void HomeTakesTheStatusAndCountsTheServerHasNow()
    {
        Home();
        // Another session moves the student to a class that has not approved him and has no exams.
        using var http = Session();
        var profile = JsonSerializer.Deserialize<Dictionary<string, object>>(http.GetStringAsync("/ApiAccount/GetUserProfile").Result);
        profile["ClassId"] = "72";
        http.PostAsJsonAsync("/ApiAccount/SaveUserProfile", profile).Result.EnsureSuccessStatusCode();

        var home = Run("tap 错题本", "back", "show");
        Assert.All(Tiles, t => Assert.Equal(0, Count(home, t)));
        Assert.Equal("Unapproved", BrireRel.Helpers.Settings.UserStatusSettings);
        Assert.Contains("[alert] 提示: 等待加入班级审批", Run("tap 待参加的考试"));
    }

    [Fact]
    public void CountsFollowEachStudentsOwnSheets()
    {
        using var one = Session();
        using var two = Session("student2");
        var before = Get(one, "/Exam/GetExamCount");
        // Each count is the length of the list home opens for it.
        foreach (var (name, status, type) in new[] { ("PendingExamCount", "Released", "Y"), ("FinishExamCount", "Submitted,Marked,Freezed,NotAnswer", "Y"),
                     ("PendingHwCount", "Released", "P"), ("FinishHwCount", "Submitted,Marked,Freezed,NotAnswer", "P") })
            Assert.Equal(before.GetProperty(name).GetInt32(), Get(one, $"/Exam/GetExamListByType?status={status}&type={type}&pageno=1&pagesize=0").GetArrayLength());

        // 交卷 of a pending exam moves it to the finished ones of that student only.
        var exam = Get(one, "/Exam/GetExamListByType?status=Released&type=Y&pageno=1&pagesize=0")[0].GetProperty("Id");
        var sheet = Get(one, "/Exam/AnswerQuestions/" + exam).GetProperty("AnswerId").GetString();
        Assert.True(Get(one, $"/Answer/SaveTotalScoreAndTime?id={sheet}&totalSeconds=60").GetBoolean());
        var after = Get(one, "/Exam/GetExamCount");
        Assert.Equal(before.GetProperty("PendingExamCount").GetInt32() - 1, after.GetProperty("PendingExamCount").GetInt32());
        Assert.Equal(before.GetProperty("FinishExamCount").GetInt32() + 1, after.GetProperty("FinishExamCount").GetInt32());
        Assert.Equal(before.GetProperty("PendingHwCount").GetInt32(), after.GetProperty("PendingHwCount").GetInt32());
        Assert.Equal(Get(two, "/Exam/GetExamListByType?status=Released&type=Y&pageno=1&pagesize=0").GetArrayLength(), Get(two, "/Exam/GetExamCount").GetProperty("PendingExamCount").GetInt32());
        Assert.Equal(HttpStatusCode.BadRequest, one.GetAsync("/Exam/GetExamListByType?status=Pending&type=Y").Result.StatusCode);
    }

    [Fact]
    public void ReadStateIsKeptPerStudent()
    {
        using var one = Session();
        using var two = Session("student2");
        int Unread(HttpClient http) => Get(http, "/Message/GetMessages?status=UnRead&type=").GetArrayLength();
        var (oneBefore, twoBefore) = (Unread(one), Unread(two));
        var id = Get(one, "/Message/GetMessages?status=UnRead&type=Exam")[0].GetProperty("Id").GetInt32();

        // Another student's message is not found; a status must be a message status.
        Assert.Equal(HttpStatusCode.NotFound, two.GetAsync($"/Message/UpdateMessage?id={id}&status=Read").Result.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, one.GetAsync($"/Message/UpdateMessage?id={id}&status=Gone").Result.StatusCode);
        Assert.True(Get(one, $"/Message/UpdateMessage?id={id}&status=Read").GetBoolean());
        Assert.Equal((oneBefore - 1, twoBefore), (Unread(one), Unread(two)));
        // And back to unread.
        Assert.True(Get(one, $"/Message/UpdateMessage?id={id}&status=UnRead").GetBoolean());
        Assert.Equal(oneBefore, Unread(one));
        Assert.Equal(HttpStatusCode.Unauthorized, new HttpClient().GetAsync(ServerUrl.TrimEnd('/') + "/Message/GetMessages").Result.StatusCode);
    }
}
