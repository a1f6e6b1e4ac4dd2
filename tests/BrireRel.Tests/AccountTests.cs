/*
 * Drives the app through console commands against the in-memory school service, covering logging
 * in and out, the settings page, registering, resetting a password and changing the phone number.
 * A texted code is read back with LastCode from what the service printed on the console. A restart
 * disposes the phone and calls StartApp, which reuses the same settings file, so a stored cookie
 * can be checked against the server's sessions. Each test gets its own server and console writer
 * from AppTest.
 */
using BrireRel.Helpers;
using Xunit;

namespace BrireRel.Tests;

public class AccountTests : AppTest
{
    /// <summary>Fills the register form, has the code "texted" and returns what 下一步 printed.</summary>
    string Register(string account, string phone, string code = null)
    {
        // The numbers 2, 3, 4 and 6 are element positions on the register page, so the order of
        // its fields must stay as it is. Tapping 获取验证码 makes the service print a code, and
        // LastCode reads that code unless the caller passes one.
        Run("tap 注册账号", "type 2 " + account, "type 3 " + phone, "type 4 abc123", "tap 获取验证码");
        return Run("type 6 " + (code ?? LastCode(phone)), "tap 下一步");
    }

    [Fact]
    public void LogInLoadsTheUserAndTheSessionOutlastsARestart()
    {
        StartApp();
        Assert.Contains("[page] HomePage", LogIn());
        Assert.Contains("李明", Run("tap 1", "show"));
        // Besides the screen, login must leave the user's id, subject list and knowledge points in
        // the stored settings.
        Assert.Equal(2, Settings.UserIDSettings);
        Assert.Contains("数学", Settings.SubjectListSettings);
        Assert.Contains("有理数", Settings.KnowledgeListSettings);

        // The new phone reads the same settings file, so the stored cookie alone must take the app
        // straight to HomePage.
        Phone.Dispose();
        StartApp();
        Assert.StartsWith("HomePage", Phone.Show());
    }

    [Fact]
    public void AWrongPasswordOrAnEmptyFieldKeepsTheLoginPage()
    {
        StartApp();
        Assert.Contains("用户名或密码错误", LogIn(password: "654321"));
        // An empty text after the field name leaves that field blank, so each of these two
        // attempts lacks exactly one field.
        Assert.Contains("请输入密码", Run("type 密码 ", "tap 登陆"));
        Assert.Contains("请输入用户名", Run("type 用户名 ", "type 密码 123456", "tap 登陆"));
        Assert.StartsWith("LoginPage", Phone.Show());
        // None of the failed attempts stores a cookie.
        Assert.Equal("", Settings.ApplicationCookieSettings);
    }

    [Fact]
    public void LogOutFromTheSidePanelEndsTheServerSession()
    {
        StartApp();
        LogIn();
        var cookie = Settings.ApplicationCookieSettings;
        Assert.Contains("应用注销成功", Run("tap 1", "tap 退出"));
        Assert.Contains("[page] LoginPage", Run("answer 好的"));
        Assert.Equal(("", ""), (Settings.ApplicationCookieSettings, Settings.UserFullnameSettings));

        // The old session is gone on the server too: /ApiAccount/IsValid is false, so login shows.
        Phone.Dispose();
        // The old cookie is written back before the restart, so the restart tests the session on
        // the server rather than the setting the logout cleared.
        Settings.ApplicationCookieSettings = cookie;
        StartApp();
        Assert.StartsWith("LoginPage", Phone.Show());
    }

    [Fact]
    public void TheSettingPageShowsTheVersionFlipsTheReminderAndLogsOut()
    {
        StartApp();
        LogIn();
        var screen = Run("tap 1", "tap icon_settings", "show");
        Assert.Contains("V1.0.0", screen);
        // Each tap swaps the switch image, so the icon to tap next is the one just shown.
        Assert.Contains("icon_switch_off", Run("tap icon_switch_on", "show"));
        Assert.Contains("icon_switch_on", Run("tap icon_switch_off", "show"));
        Assert.Contains("\"V1.0.0\"", Run("tap 关于", "show"));
        Assert.Contains("[page] ForgotPasswordPage", Run("back", "tap 修改密码"));

        // 退出 on the setting page also clears the cookie, so the restart stays on LoginPage.
        Assert.Contains("[page] LoginPage", Run("back", "tap 退出"));
        Assert.Equal("", Settings.ApplicationCookieSettings);
        Phone.Dispose();
        StartApp();
        Assert.StartsWith("LoginPage", Phone.Show());
    }

    [Fact]
    public void RegisteringLogsInThenUploadsThePhotoAndOpensTheProfile()
    {
        StartApp();
        var printed = Register("newkid", "13900000009");
        Assert.Contains("注册成功", printed);
        // The move to PhotoUploadPage comes only after a delay, hence a wait of 3100 ms after the
        // register reply.
        Assert.Contains("[page] PhotoUploadPage", Run("wait 3100"));
        Assert.Equal(("newkid", "13900000009"), (Settings.UserNameSettings, Settings.UserPhoneSettings));
        Assert.NotEqual(0, Settings.UserIDSettings);

        Run("tap 选择图片");
        // The service answers an upload with /Files/name, and the app stores it with the server
        // address in front. The same URL must then show on this page and on RegisterDetailPage.
        Assert.StartsWith(ServerUrl + "/Files/", Settings.UserAvatarSettings);
        Assert.Contains(Settings.UserAvatarSettings, Phone.Show());
        Assert.Contains("[page] RegisterDetailPage", Run("tap 下一步"));
        Assert.Contains(Settings.UserAvatarSettings, Phone.Show());
    }

    [Fact]
    public void RegisteringRefusesABadPhoneAWrongCodeAndATakenName()
    {
        StartApp();
        Assert.Contains("请输入正确的手机号", Run("tap 注册账号", "type 3 1390000", "tap 获取验证码"));
        // Going back leaves the form, and Register taps 注册账号 again, so each case starts on a new
        // form.
        Run("back");
        Assert.Contains("验证码不正确", Register("newkid", "13900000009", "000000"));
        Run("back");
        Assert.Contains("用户名已被注册", Register("student1", "13900000008"));
        Assert.StartsWith("RegisterPage", Phone.Show());
        Assert.Equal("", Settings.ApplicationCookieSettings);

        // With the service out of reach, 下一步 shows the network error instead of crashing.
        Server.StopAsync().Wait();
        // 下一步 is tapped on the form left from the taken-name attempt, now with the server stopped.
        Assert.Contains("不能连接到网络服务器", Run("tap 下一步"));
        Assert.Empty(Phone.Crashes);
    }

    [Fact]
    public void AForgottenPasswordIsResetWithTheTextedCode()
    {
        StartApp();
        // The account typed on the login page decides where the code goes, here student1's number
        // 13800000001.
        Assert.Contains("[page] ForgotPasswordPage", Run("type 用户名 student1", "tap 忘记密码"));
        Run("tap 获取验证码", "type 请输入密码 newpass1", "type 请确认密码 newpass1");
        Assert.Contains("验证码错误", Run("type 验证码 000000", "tap 确定"));
        // Even with the right code, a confirmation that differs keeps the page.
        Assert.Contains("输入密码不一致", Run("type 验证码 " + LastCode("13800000001"), "type 请确认密码 newpass2", "tap 确定"));
        Assert.Contains("[page] LoginPage", Run("type 请确认密码 newpass1", "tap 确定"));

        // The old password 123456 no longer works.
        Assert.Contains("用户名或密码错误", LogIn());
        Assert.Contains("[page] HomePage", LogIn(password: "newpass1"));
    }

    [Fact]
    public void ThePhoneNumberChangesWithTheRightCodeOnly()
    {
        StartApp();
        LogIn();
        Run("tap 1", "tap icon_settings", "tap 更换手机号", "type 请填写11位手机号 13911112222", "tap 获取验证码");
        Assert.Contains("验证码错误", Run("type 验证码 000000", "tap 确定"));
        // A wrong code leaves the stored phone at the old number.
        Assert.Equal("13800000001", Settings.UserPhoneSettings);
        Assert.Contains("[page] SettingPage", Run("type 验证码 " + LastCode("13911112222"), "tap 确定"));
        Assert.Equal("13911112222", Settings.UserPhoneSettings);

        // The server took it: the next reset code goes to the new number.
        Run("tap 修改密码", "tap 获取验证码");
        Assert.Matches("^\\d{6}$", LastCode("13911112222"));
        // The writer is new for each test, and no code went to the old number in this one. The
        // regex therefore finds no match, and Last throws on the empty sequence.
        Assert.Throws<InvalidOperationException>(() => LastCode("13800000001"));
    }
}
