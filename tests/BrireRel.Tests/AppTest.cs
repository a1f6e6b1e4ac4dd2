using System.Net;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using BrireRel.Droid;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrireRel.Tests;

/// <summary>
/// Starts the stand-in school service on a free loopback port and the app on the stand-in phone,
/// with a settings file of its own, and drives it the way the console does.
/// </summary>
public abstract class AppTest : IDisposable
{
    protected readonly WebApplication Server;
    protected readonly string ServerUrl;
    protected Phone Phone;
    readonly string _folder = Directory.CreateTempSubdirectory("brirerel-test").FullName;
    readonly StringWriter _serverConsole = new StringWriter();

    protected AppTest()
    {
        Environment.SetEnvironmentVariable("BRIREREL_SETTINGS", Path.Combine(_folder, "settings.json"));
        Console.SetOut(_serverConsole);
        Server = SchoolService.SchoolServer.Build("http://127.0.0.1:0");
        Server.StartAsync().Wait();
        ServerUrl = Server.Urls.First();
    }

    /// <summary>Starts (or restarts, keeping the stored settings) the app on a new phone.</summary>
    protected string StartApp()
    {
        Phone = new Phone { DataFolder = _folder };
        return Phone.Start(new DeviceSetup(), server: ServerUrl);
    }

    /// <summary>Runs console commands one after another; returns all that was printed.</summary>
    protected string Run(params string[] commands) => string.Concat(commands.Select(c => Phone.Run(c)));

    protected string LogIn(string account = "student1", string password = "123456") =>
        Run("type 用户名 " + account, "type 密码 " + password, "tap 登陆");

    /// <summary>Taps the element offset places after the first whose line holds the text (a row's grid, a square's frame).</summary>
    protected string TapAfter(string text, int offset = 1) => Run("tap " + (Phone.Find(text) + offset));

    /// <summary>The screen without the element numbers.</summary>
    protected string Screen() => Regex.Replace(Phone.Show(), @"\[\d+\] ", "").Replace("\r", "");

    protected static int Rows(string screen) => Regex.Matches(screen, @"row \d+:").Count;

    /// <summary>A session of its own on the service, as another device of the account.</summary>
    protected HttpClient Session(string account = "student1", string password = "123456")
    {
        var http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(ServerUrl) };
        http.PostAsJsonAsync("/ApiAccount/Login", new { AccountName = account, Password = password }).Result.EnsureSuccessStatusCode();
        return http;
    }

    /// <summary>The last code the service "texted" to this phone number.</summary>
    protected string LastCode(string phone) =>
        Regex.Matches(_serverConsole.ToString(), "SMS to " + phone + ": code (\\d+)").Last().Groups[1].Value;

    public void Dispose()
    {
        Phone?.Dispose();
        Server.StopAsync().Wait();
        Directory.Delete(_folder, true);
    }
}
