/*
 * Exercises the profile page reached from settings: showing, editing and saving name, gender,
 * area, school, grade, class and photo. Each save is checked against GetUserProfile, read through
 * a separate login. The choices form a chain: area limits schools, school limits grades and grade
 * limits classes, so changing one clears those below it. Saving checks the fields in order, and a
 * session ended on the server shows up as the service's error toast.
 */
using BrireRel.Helpers;
using System.Text.Json;
using Xunit;

namespace BrireRel.Tests;

public class ProfileTests : AppTest
{
    /// <summary>Logs in on the phone and opens 个人资料 from the settings page.</summary>
    string OpenProfile()
    {
        StartApp();
        LogIn();
        // Element 1 opens the side panel, where the settings icon leads on to the profile. The
        // final "show" makes the returned text the page dump.
        return Run("tap 1", "tap icon_settings", "tap 个人资料", "show");
    }

    /// <summary>What /ApiAccount/GetUserProfile returns for the account, in a session of its own.</summary>
    JsonElement ServerProfile(string account = "student1", string password = "123456")
    {
        // A login of its own, so reading the profile needs nothing from the phone's session.
        using var http = Session(account, password);
        return JsonDocument.Parse(http.GetStringAsync("/ApiAccount/GetUserProfile").Result).RootElement;
    }

    /// <summary>
    /// For string values ToString gives the text without quotes, so results compare directly with
    /// plain strings.
    /// </summary>
    static string Str(JsonElement e, string name) => e.GetProperty(name).ToString();

    [Fact]
    public void TheProfileShowsTheStoredUser()
    {
        var screen = OpenProfile();
        Assert.Contains("RegisterDetailPage", screen);
        foreach (var text in new[] { "李明(20260101)", "\"男\"", "北京市 北京市 海淀区", "海淀实验中学", "\"初一\"", "初一(1)班", "\"学生\"" })
            Assert.Contains(text, screen);
    }

    [Fact]
    public void NameAndGenderAreEditedAndSaved()
    {
        OpenProfile();
        // Fields 6 and 7 take the name and the student number. The gender picker opened afterwards
        // lists 女 as row 1.
        Run("tap 姓名", "type 6 王小明", "type 7 20269999", "tap 保存", "tap 性别");
        Assert.Contains("row 1: 女", Phone.Show());
        var screen = Run("tap 女", "show");
        Assert.Contains("王小明(20269999)", screen);
        Assert.Contains("\"女\"", screen);

        // Saving the profile returns to the settings page, after which the server holds the new
        // values.
        Assert.Contains("[page] SettingPage", Run("tap 保存"));
        var saved = ServerProfile();
        Assert.Equal(("王小明", "20269999", "女"), (Str(saved, "FullName"), Str(saved, "StudentNo"), Str(saved, "Gender")));
        // The class did not change: still approved. Home and the side panel show the new name.
        Assert.Equal("Approved", Str(saved, "Status"));
        Assert.Contains("王小明(20269999)", Run("back", "tap 1", "show"));
    }

    [Fact]
    public void SavingAfterTheSessionEndedShowsTheServiceMessage()
    {
        OpenProfile();
        // The session ends on the server: a log off with the phone's session cookie.
        using var http = new HttpClient { BaseAddress = new Uri(ServerUrl) };
        // Sending the phone's stored cookie value ends the very session the app still holds, so
        // the next save is rejected.
        http.DefaultRequestHeaders.Add("Cookie", SchoolService.SchoolServer.CookieName + "=" + Settings.ApplicationCookieSettings);
        http.PostAsync("/ApiAccount/Logoff", null).Result.EnsureSuccessStatusCode();

        Assert.Contains("[toast] Error: 错误: 未登录", Run("tap 保存"));
        Assert.StartsWith("RegisterDetailPage", Phone.Show());
    }

    [Fact]
    public void TheAreaComesFromTheListsOrFromTheGpsPosition()
    {
        OpenProfile();
        // Each level lists the children of the tapped entry: provinces, then that province's
        // cities, then the city's districts. The last tap writes all three into the area line.
        Assert.Contains("row 1: 江苏省", Run("tap 地区", "show"));
        Assert.Contains("row 1: 苏州市", Run("tap 江苏省", "show"));
        Assert.Contains("row 1: 鼓楼区", Run("tap 南京市", "show"));
        Assert.Contains("江苏省 南京市 鼓楼区", Run("tap 鼓楼区", "show"));

        // The server finds the district nearest to the phone's position.
        Environment.SetEnvironmentVariable("BRIREREL_LATITUDE", "31.30");
        Environment.SetEnvironmentVariable("BRIREREL_LONGITUDE", "120.60");
        try
        {
            Assert.Contains("江苏省 苏州市 姑苏区", Run("tap 地区", "show"));
            Run("tap 确定");
            var screen = Phone.Show();
            Assert.StartsWith("RegisterDetailPage", screen);
            Assert.Contains("江苏省 苏州市 姑苏区", screen);
        }
        finally
        {
            Environment.SetEnvironmentVariable("BRIREREL_LATITUDE", null);
            Environment.SetEnvironmentVariable("BRIREREL_LONGITUDE", null);
        }
    }

    [Fact]
    public void AnotherSchoolAndClassAreSavedAndTheUserAwaitsApproval()
    {
        OpenProfile();
        Run("tap 地区");
        Run("tap 江苏省", "tap 南京市", "tap 玄武区");
        // The school list follows the chosen district, so the old school is not offered.
        Assert.DoesNotContain("海淀实验中学", Run("tap 学校", "show"));
        Run("tap 玄武中学");
        Run("tap 年级");
        Run("tap 初一");
        Run("tap 班级");
        Run("tap 初一(1)班");
        Assert.Contains("[page] SettingPage", Run("tap 保存"));

        var saved = ServerProfile();
        Assert.Equal(("江苏省", "南京市", "玄武区"), (Str(saved, "Province"), Str(saved, "City"), Str(saved, "District")));
        Assert.Equal(("玄武中学", "初一", "初一(1)班"), (Str(saved, "School"), Str(saved, "Grade"), Str(saved, "Class")));
        // Class 71 again, but of another school: a new class to be approved, which home reads.
        Assert.Equal("Unapproved", Str(saved, "Status"));
        Assert.Contains("玄武中学", Run("back", "show"));
        Assert.Contains("[alert] 提示: 等待加入班级审批", Run("tap 待参加的考试"));
    }

    [Fact]
    public void ThePhotoIsChangedFromTheProfile()
    {
        OpenProfile();
        // The server stores the new photo under /Files/. The page shows it as that path appended
        // to the server address without a doubled slash.
        var screen = Run("tap 设置头像", "show");
        var avatar = Str(ServerProfile(), "Avatar");
        Assert.StartsWith("/Files/", avatar);
        Assert.Contains("CircleImage " + ServerUrl.TrimEnd('/') + avatar, screen);
        Assert.Contains("CircleImage " + ServerUrl.TrimEnd('/') + avatar, Run("back", "back", "show"));
    }

    [Fact]
    public void TheAreaClearsTheSchoolTheSchoolTheGradeAndTheGradeTheClass()
    {
        OpenProfile();
        // The same school keeps grade and class.
        Run("tap 学校");
        var screen = Run("tap 海淀实验中学", "show");
        Assert.Contains("初一(1)班", screen);

        Run("tap 年级");
        screen = Run("tap 初二", "show");
        Assert.Contains("\"初二\"", screen);
        // A new grade clears the class and limits the class list to that grade's classes.
        Assert.DoesNotContain("初一(1)班", screen);
        Assert.Contains("row 0: 初二(1)班", Run("tap 班级", "show"));
        Run("tap 初二(1)班");

        // Another area clears the school, and with it grade and class.
        Run("tap 地区");
        Run("tap 江苏省", "tap 南京市", "tap 玄武区");
        screen = Phone.Show();
        Assert.DoesNotContain("海淀实验中学", screen);
        Assert.DoesNotContain("初二", screen);
        Run("tap 学校");
        Run("tap 玄武中学");
        Assert.Contains("玄武中学", Phone.Show());

        // Unsaved changes are offered for saving on the way back; 取消 drops them.
        Assert.Contains("[alert] 提示: 是否要保存个人信息", Run("back"));
        Run("answer 取消");
        Assert.Equal("初一(1)班", Str(ServerProfile(), "Class"));
    }

    [Fact]
    public void SavingNamesTheFirstEmptyFieldAndEachChoiceNeedsTheOneAbove()
    {
        // A new account reaches the empty profile after registration.
        StartApp();
        // Registration types the account, phone number and password into fields 2 to 4. LastCode
        // supplies the code for that number, which goes into field 6.
        Run("tap 注册账号", "type 2 newkid", "type 3 13812345678", "type 4 abc123", "tap 获取验证码");
        Run("type 6 " + LastCode("13812345678"), "tap 下一步", "wait 3000", "tap 下一步");
        Assert.StartsWith("RegisterDetailPage", Phone.Show());

        // Each save names only the first missing field, in the order name, gender, area, school,
        // grade, class.
        Assert.Contains("请输入姓名", Run("tap 保存"));
        Run("tap 姓名", "type 6 赵六", "tap 保存");
        Assert.Contains("请选择性别", Run("tap 保存"));
        Run("tap 性别", "tap 男");
        Assert.Contains("请选择地区", Run("tap 保存"));
        // Each picker refuses to open until the choice above it is made, and its alert must be
        // answered before the next tap.
        Assert.Contains("[alert] 提示: 请选择地区", Run("tap 学校"));
        Assert.Contains("[alert] 提示: 请选择学校", Run("answer 确定", "tap 年级"));
        Assert.Contains("[alert] 提示: 请选择年级", Run("answer 确定", "tap 班级"));
        Run("answer 确定");
        Run("tap 地区");
        // The province and the city share the name 北京市, so the first tap names the row.
        Run("tap row 0: 北京市", "tap 北京市", "tap 海淀区");
        Assert.Contains("请选择学校", Run("tap 保存"));
        Run("tap 学校");
        Run("tap 海淀实验中学");
        Assert.Contains("请选择年级", Run("tap 保存"));
        Run("tap 年级");
        Run("tap 初二");
        Assert.Contains("请选择班级", Run("tap 保存"));
        Run("tap 班级");
        Run("tap 初二(1)班");
        // With every field set, the save goes on to the home page.
        Assert.Contains("[page] HomePage", Run("tap 保存"));

        var saved = ServerProfile("newkid", "abc123");
        Assert.Equal(("赵六", "男", "海淀区", "初二(1)班", "Unapproved"),
            (Str(saved, "FullName"), Str(saved, "Gender"), Str(saved, "District"), Str(saved, "Class"), Str(saved, "Status")));
    }
}
