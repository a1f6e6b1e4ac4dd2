// Stand-in of the school web service: /Message (a user's notices with read state) and /Log (printed on the console).
namespace SchoolService;

public static partial class SchoolServer
{
    public class LogBody { public string DeviceInfo { get; set; } public string LogMessage { get; set; } public int UserId { get; set; } }

    static readonly string[] MessageStatuses = { "Read", "UnRead" };
    static readonly string[] MessageTypes = { "Exam", "System" };

    static void MapMessage(WebApplication app, State s)
    {
        // status and type: an EnumMessageStatus / EnumMessageType name, empty = any; newest first.
        app.MapGet("/Message/GetMessages", (HttpContext ctx) => Auth(ctx, s, u =>
        {
            string status = Q(ctx, "status"), type = Q(ctx, "type");
            if (status != "" && !MessageStatuses.Contains(status) || type != "" && !MessageTypes.Contains(type)) return Fail("无效的状态或类型");
            return Results.Json(s.Messages.Where(m => m.UserId == u.Id && (status == "" || m.Status == status) && (type == "" || m.Type == type))
                .OrderByDescending(m => m.CreatedOn).ThenByDescending(m => m.Id).Select(m => new { m.Id, m.Title, m.Msg, m.Type, m.CreatedOn, m.Status }));
        }));

        app.MapGet("/Message/UpdateMessage", (HttpContext ctx) => Auth(ctx, s, u =>
        {
            var m = s.Messages.FirstOrDefault(x => x.Id.ToString() == Q(ctx, "id") && x.UserId == u.Id);
            if (m == null) return Fail("消息不存在", 404);
            if (!MessageStatuses.Contains(Q(ctx, "status"))) return Fail("无效的状态");
            m.Status = Q(ctx, "status");
            return Results.Json(true);
        }));

        app.MapPost("/Log/Add", (LogBody b, HttpContext ctx) =>
        {
            Console.WriteLine($"LOG user {(b?.UserId > 0 ? b.UserId : CurrentUser(ctx, s)?.Id ?? 0)} [{b?.DeviceInfo}]: {b?.LogMessage}");
            return Results.Json(true);
        });
    }
}
