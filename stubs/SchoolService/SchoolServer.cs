// Stand-in of the school web service: ASP.NET Core minimal API on 127.0.0.1, state in memory.
namespace SchoolService;

public static partial class SchoolServer
{
    public const string CookieName = ".AspNet.ApplicationCookie";

    /// <summary>Builds the server on 127.0.0.1 at the port of urls, like http://127.0.0.1:5080 (port 0 picks a free one).</summary>
    public static WebApplication Build(string urls, string seedPath = null)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.ConfigureKestrel(k => k.Listen(System.Net.IPAddress.Loopback, new Uri(urls).Port));
        builder.Logging.ClearProviders();
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();
        var state = State.Load(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
        // The app calls both http://host/api/Path and http://host/Path.
        app.UsePathBase("/api");
        // One request at a time, so the state needs no other locking.
        var gate = new SemaphoreSlim(1);
        app.Use(async (ctx, next) => { await gate.WaitAsync(); try { await next(); } finally { gate.Release(); } });
        MapAccount(app, state);
        MapExam(app, state);
        MapMessage(app, state);
        MapFilter(app, state);
        app.MapGet("/Files/{name}", (string name) =>
            state.Files.TryGetValue(name, out var bytes) ? Results.File(bytes, name.EndsWith(".png") ? "image/png" : "image/jpeg") : Results.NotFound());
        return app;
    }

    static IResult Fail(string message, int status = 400) => Results.Json(new { Message = message }, statusCode: status);

    static UserRec CurrentUser(HttpContext ctx, State state) =>
        ctx.Request.Cookies.TryGetValue(CookieName, out var token) && state.Sessions.TryGetValue(token, out var id)
            ? state.Users.FirstOrDefault(u => u.Id == id) : null;

    static void StartSession(HttpContext ctx, State state, UserRec user)
    {
        var token = Guid.NewGuid().ToString("N");
        state.Sessions[token] = user.Id;
        ctx.Response.Cookies.Append(CookieName, token, new CookieOptions { Path = "/", HttpOnly = true });
    }

    /// <summary>Stands in for a text message: the code (a new one unless given) is printed on the server's console.</summary>
    static void SendCode(State state, string key, string phone, string code = null)
    {
        code ??= Random.Shared.Next(0, 1000000).ToString("D6");
        state.Codes[key] = code;
        Console.WriteLine($"SMS to {phone}: code {code}");
    }

    static string StoreFile(State state, byte[] bytes, string extension)
    {
        var name = Guid.NewGuid().ToString("N") + (string.IsNullOrEmpty(extension) ? ".jpg" : extension);
        state.Files[name] = bytes;
        return "/Files/" + name;
    }

    public static async Task Main(string[] args)
    {
        var urls = args.SkipWhile(a => a != "--urls").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:5080";
        var app = Build(urls);
        await app.StartAsync();
        Console.WriteLine("school service on " + string.Join(", ", app.Urls));
        await app.WaitForShutdownAsync();
    }
}
