// Stand-in of the school web service: the /ApiAccount part (accounts, sessions, codes, profile, avatar).
using System.Text.Json.Nodes;

namespace SchoolService;

public static partial class SchoolServer
{
    public class UserBody { public string AccountName { get; set; } public string Password { get; set; } public string ConfirmPassword { get; set; } public string PhoneNumber { get; set; } public string Code { get; set; } public string Type { get; set; } }
    public class PhoneBody { public string PhoneNumber { get; set; } public string Code { get; set; } }

    static object Profile(State s, UserRec u)
    {
        var school = s.School(u.SchoolId);
        return new
        {
            UserId = u.Id, u.FullName, StudentNo = u.StudentNo, u.Gender, PhoneNumber = u.Phone, u.Avatar,
            Province = s.AreaName(s.Provinces, u.ProvinceId), City = s.AreaName(s.Cities, u.CityId), District = s.AreaName(s.Districts, u.DistrictId),
            School = school?.Name ?? "", u.SchoolId, Grade = s.Grade(u)?.Name ?? "", u.GradeId, Class = s.Class(u)?.Name ?? "", u.ClassId, u.Status
        };
    }

    static void MapAccount(WebApplication app, State s)
    {
        app.MapPost("/ApiAccount/Login", (UserBody b, HttpContext ctx) =>
        {
            var u = s.Users.FirstOrDefault(x => (x.AccountName == b?.AccountName || x.Phone == b?.AccountName) && x.Password == b?.Password);
            if (u == null) return Fail("用户名或密码错误");
            StartSession(ctx, s, u);
            return Results.Json(Profile(s, u));
        });

        // With ?accountName= it sends a password-reset code to that account's phone instead.
        app.MapPost("/ApiAccount/Register", async (HttpContext ctx) =>
        {
            var accountName = ctx.Request.Query["accountName"].ToString();
            if (accountName != "")
            {
                var owner = s.Users.FirstOrDefault(x => x.AccountName == accountName);
                if (owner == null) return Fail("用户不存在");
                SendCode(s, "reset:" + accountName, owner.Phone);
                return Results.Json(new { AccountName = owner.AccountName, PhoneNumber = owner.Phone });
            }
            var b = await ctx.Request.ReadFromJsonAsync<UserBody>();
            if (string.IsNullOrEmpty(b?.AccountName) || string.IsNullOrEmpty(b.Password)) return Fail("用户名和密码不能为空");
            if (s.Users.Any(x => x.AccountName == b.AccountName)) return Fail("用户名已被注册");
            if (!s.Codes.TryGetValue(b.PhoneNumber ?? "", out var code) || code != b.Code) return Fail("验证码错误");
            var u = new UserRec { Id = s.Users.Max(x => x.Id) + 1, AccountName = b.AccountName, Password = b.Password, Phone = b.PhoneNumber, Role = string.IsNullOrEmpty(b.Type) ? "Student" : b.Type };
            s.Users.Add(u);
            s.Codes.Remove(b.PhoneNumber);
            StartSession(ctx, s, u);
            return Results.Json(new { AccountName = u.AccountName, PhoneNumber = u.Phone, UserId = u.Id });
        });

        // The app makes the code and asks the service to text it.
        app.MapPost("/ApiAccount/SendSmsMessage", (string phoneNumber, string code) =>
        {
            SendCode(s, phoneNumber, phoneNumber, code);
            return Results.Json(true);
        });

        app.MapPost("/ApiAccount/ResetPassword", (string phonenumber, string password, string code) =>
        {
            var u = s.Users.FirstOrDefault(x => x.AccountName == phonenumber);
            if (u == null || !s.Codes.TryGetValue("reset:" + phonenumber, out var sent) || sent != code) return Fail("验证码错误");
            u.Password = password;
            s.Codes.Remove("reset:" + phonenumber);
            return Results.Json(true);
        });

        app.MapGet("/ApiAccount/IsValid", (HttpContext ctx) => Results.Json(CurrentUser(ctx, s) != null));

        app.MapPost("/ApiAccount/Logoff", (HttpContext ctx) =>
        {
            var known = ctx.Request.Cookies.TryGetValue(CookieName, out var token) && s.Sessions.Remove(token);
            ctx.Response.Cookies.Delete(CookieName, new CookieOptions { Path = "/" });
            return Results.Json(known);
        });

        app.MapPost("/ApiAccount/IsKdb", (string subjectId, HttpContext ctx) =>
        {
            var u = CurrentUser(ctx, s);
            return u == null ? Fail("未登录", 401) : Results.Json(u.KdbSubjects.Contains(subjectId));
        });

        app.MapGet("/ApiAccount/GetUserProfile", (HttpContext ctx) =>
        {
            var u = CurrentUser(ctx, s);
            return u == null ? Fail("未登录", 401) : Results.Json(Profile(s, u));
        });

        app.MapPost("/ApiAccount/SaveUserProfile", (JsonObject d, HttpContext ctx) =>
        {
            var u = CurrentUser(ctx, s);
            if (u == null) return Fail("未登录", 401);
            string Get(string k) => d[k]?.ToString() ?? "";
            string AreaId(IEnumerable<Area> areas, string v) => areas.FirstOrDefault(a => a.Id == v || a.Name == v)?.Id ?? "";
            // Class ids repeat between schools: another school is another class too.
            if (Get("ClassId") != u.ClassId || Get("SchoolId") != u.SchoolId) u.Status = "Unapproved";
            u.FullName = Get("FullName"); u.StudentNo = Get("StudentNo"); u.Gender = Get("Gender");
            u.ProvinceId = AreaId(s.Provinces, Get("Province")); u.CityId = AreaId(s.Cities, Get("City")); u.DistrictId = AreaId(s.Districts, Get("District"));
            u.SchoolId = Get("SchoolId"); u.GradeId = Get("GradeId"); u.ClassId = Get("ClassId");
            return Results.Json(true);
        });

        app.MapPost("/ApiAccount/SendChangePhonenumberCode", (string mobilephone, HttpContext ctx) =>
        {
            var u = CurrentUser(ctx, s);
            if (u == null) return Fail("未登录", 401);
            SendCode(s, "phone:" + u.Id + ":" + mobilephone, mobilephone);
            return Results.Json(true);
        });

        app.MapPost("/ApiAccount/VerifyPhoneNumber", (PhoneBody b, HttpContext ctx) =>
        {
            var u = CurrentUser(ctx, s);
            if (u == null) return Fail("未登录", 401);
            var key = "phone:" + u.Id + ":" + b?.PhoneNumber;
            if (!s.Codes.TryGetValue(key, out var code) || code != b.Code) return Fail("验证码错误");
            u.Phone = b.PhoneNumber;
            s.Codes.Remove(key);
            return Results.Json(true);
        });

        app.MapPost("/ApiAccount/UploadAvatar", async (HttpContext ctx) =>
        {
            var form = await ctx.Request.ReadFormAsync();
            var file = form.Files.FirstOrDefault();
            var u = CurrentUser(ctx, s) ?? s.Users.FirstOrDefault(x => x.AccountName == form["userName"].ToString());
            if (u == null || file == null) return Fail("上传失败");
            using var ms = new MemoryStream();
            await file.CopyToAsync(ms);
            u.Avatar = StoreFile(s, ms.ToArray(), Path.GetExtension(file.FileName));
            return Results.Json(u.Avatar);
        });
    }
}
