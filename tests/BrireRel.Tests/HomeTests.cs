/*
 * Drives the app's home screen against the test server and checks that what it shows matches
 * server data. It compares the tile counts with the lists they open and the unread exam notices
 * with the message API. It also checks the user's name and class status after changes made
 * elsewhere. Home starts the app, logs in and returns the screen text that Count parses, while Get
 * reads JSON through a separate HTTP session.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace BrireRel.Tests;

public class HomeTests : AppTest
{
    /// <summary>
    /// Each text is both the tap target on home and the title asserted on the list page it opens.
    /// </summary>
    static readonly string[] Tiles = { "待参加的考试", "已结束的考试", "待参加的作业", "已完成的作业" };

    static JsonElement Get(HttpClient http, string path) => JsonDocument.Parse(http.GetStringAsync(path).Result).RootElement;

    /// <summary>
    /// Reads the number in the label just before the tile's label: for example, `Label "3"`
    /// followed by `[5] Label "待参加的考试"` gives 3. With no match the group is empty and int.Parse
    /// throws.
    /// </summary>
    static int Count(string screen, string tile) => int.Parse(Regex.Match(screen, "Label \"(\\d+)\"\\s+\\[\\d+\\] Label \"" + tile + "\"").Groups[1].Value);

    string Home()
    {
        StartApp();
        LogIn();
        return Phone.Show();
    }

    [Fact]
    public void EachCountOpensTheListOfWhatItCounts()
    {
        var home = Home();
        // The seed gives the class 9 exams and homework (the practice is not counted).
        Assert.Equal(9, Tiles.Sum(t => Count(home, t)));
        foreach (var tile in Tiles)
        {
            var list = Run("tap " + tile, "show");
            Assert.Contains("ExamListWithTypePage\n[1] StackLayout *tap\n  [2] Image Images/arrow_left\n  [3] Label \"返回\"\n[4] Label \"" + tile + "\"", list);
            // Each list must hold exactly as many rows as its tile counted on the home screen
            // captured before any tap.
            Assert.Equal(Count(home, tile), Rows(list));
            // Returning to home before the next tile makes each tap resolve against the home
            // screen.
            Run("back");
        }
    }

    [Fact]
    public void UnreadExamNoticesShowOnHomeAndOpenTheMessages()
    {
        var home = Home();
        var unread = Get(Session(), "/Message/GetMessages?status=UnRead&type=Exam").GetArrayLength();
        // A positive count keeps the row comparison below from passing on two empty lists.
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

        // Element 8 is the first message row. Afterwards its icon loses the dot, and the server
        // lists the title among the read messages.
        screen = Run("tap 8", "show");
        Assert.Contains("row 0: image Images/icon_alert_orange | 新练习", screen);
        var read = Get(Session(), "/Message/GetMessages?status=Read&type=").EnumerateArray().Select(m => m.GetProperty("Title").GetString()).ToList();
        Assert.Contains("新练习", read);
        // Home reads unread notices again on return, so it shows one row fewer than at login.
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
        // The profile goes through a dictionary and back, so only ClassId changes in what is
        // posted.
        var profile = JsonSerializer.Deserialize<Dictionary<string, object>>(http.GetStringAsync("/ApiAccount/GetUserProfile").Result);
        profile["ClassId"] = "72";
        http.PostAsJsonAsync("/ApiAccount/SaveUserProfile", profile).Result.EnsureSuccessStatusCode();

        // Leaving home and coming back makes it fetch status and counts again. All tiles then drop
        // to zero and the stored status becomes Unapproved.
        var home = Run("tap 错题本", "back", "show");
        Assert.All(Tiles, t => Assert.Equal(0, Count(home, t)));
        Assert.Equal("Unapproved", BrireRel.Helpers.Settings.UserStatusSettings);
        Assert.Contains("[alert] 提示: 等待加入班级审批", Run("tap 待参加的考试"));
    }
}
