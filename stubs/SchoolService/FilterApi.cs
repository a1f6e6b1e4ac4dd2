// Stand-in of the school web service: /Filter (the seed's choice lists as [{Text, Value}]) and /Location (geocoding).
// Province, city and district are asked for by name (an id is taken too); school, grade and class by id.
namespace SchoolService;

public static partial class SchoolServer
{
    static object Items<T>(IEnumerable<T> items, Func<T, string> text, Func<T, string> value) => items.Select(x => new { Text = text(x), Value = value(x) });
    static Area AreaOf(IEnumerable<Area> areas, string v) => areas.FirstOrDefault(a => a.Name == v || a.Id == v);

    static void MapFilter(WebApplication app, State s)
    {
        app.MapGet("/Filter/Genders", () => Results.Json(Items(s.Genders, g => g, g => g)));
        app.MapGet("/Filter/Provinces", () => Results.Json(Items(s.Provinces, a => a.Name, a => a.Id)));
        app.MapGet("/Filter/Cities", (HttpContext ctx) => Results.Json(Items(AreaOf(s.Provinces, Q(ctx, "province"))?.Children ?? new(), a => a.Name, a => a.Id)));
        app.MapGet("/Filter/Districts", (HttpContext ctx) => Results.Json(Items(AreaOf(s.Cities, Q(ctx, "city"))?.Children ?? new(), a => a.Name, a => a.Id)));

        // The schools of the district, or of the whole city when no district is given.
        app.MapGet("/Filter/Schools", (HttpContext ctx) =>
        {
            var districts = (AreaOf(s.Cities, Q(ctx, "city"))?.Children ?? new()).Where(d => Q(ctx, "district") == "" || d.Name == Q(ctx, "district") || d.Id == Q(ctx, "district"));
            return Results.Json(Items(s.Schools.Where(x => districts.Any(d => d.Id == x.DistrictId)), x => x.Name, x => x.Id));
        });

        app.MapGet("/Filter/Grades", (HttpContext ctx) => Results.Json(Items(s.School(Q(ctx, "schoolId"))?.Grades ?? new(), g => g.Name, g => g.Id)));
        app.MapGet("/Filter/Classes", (HttpContext ctx) =>
            Results.Json(Items(s.School(Q(ctx, "schoolId"))?.Grades.FirstOrDefault(g => g.Id == Q(ctx, "gradeId"))?.Classes ?? new(), c => c.Name, c => c.Id)));
        app.MapGet("/Filter/Subjects", (HttpContext ctx) => Results.Json(Items(s.School(Q(ctx, "schoolId"))?.Subjects ?? new(), x => x.Name, x => x.Id)));
        // The knowledge points of the school's subjects; Value = subject id-number.
        app.MapGet("/Filter/KnowledgeGroups", (HttpContext ctx) => Results.Json((s.School(Q(ctx, "schoolId"))?.Subjects ?? new())
            .SelectMany(x => x.Knowledge.Select((k, i) => new { Text = k, Value = x.Id + "-" + (i + 1) }))));

        // The district whose seed coordinates lie nearest to the point (longitude scaled by cos(latitude)).
        app.MapGet("/Location/GetLocation", (HttpContext ctx) =>
        {
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            if (!double.TryParse(Q(ctx, "lat"), System.Globalization.NumberStyles.Float, inv, out var lat) || !double.TryParse(Q(ctx, "lon"), System.Globalization.NumberStyles.Float, inv, out var lon))
                return Fail("无效的位置");
            var k = Math.Cos(lat * Math.PI / 180);
            var hit = s.Provinces.SelectMany(p => p.Children.SelectMany(c => c.Children.Select(d => (p, c, d))))
                .MinBy(x => Math.Pow(x.d.Lat - lat, 2) + Math.Pow((x.d.Lon - lon) * k, 2));
            return hit.d == null ? Fail("未找到位置", 404) : Results.Json(new { Province = hit.p.Name, City = hit.c.Name, District = hit.d.Name });
        });
    }
}
