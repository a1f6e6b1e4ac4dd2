// Stand-in of the school web service: its in-memory state, loaded from seed.json.
using System.Text.Json;

namespace SchoolService;

public class Area { public string Id { get; set; } public string Name { get; set; } public double Lat { get; set; } public double Lon { get; set; } public List<Area> Children { get; set; } = new(); }
public class Named { public string Id { get; set; } public string Name { get; set; } }
public class GradeRec : Named { public List<Named> Classes { get; set; } = new(); }
public class SubjectRec : Named { public string Image { get; set; } public List<string> Knowledge { get; set; } = new(); }
public class SchoolRec : Named { public string DistrictId { get; set; } public List<GradeRec> Grades { get; set; } = new(); public List<SubjectRec> Subjects { get; set; } = new(); }

public class UserRec
{
    public int Id { get; set; }
    public string AccountName { get; set; }
    public string Password { get; set; }
    public string Phone { get; set; }
    public string Role { get; set; } = "Student";
    public string FullName { get; set; } = "";
    public string StudentNo { get; set; } = "";
    public string Gender { get; set; } = "";
    public string ProvinceId { get; set; } = "";
    public string CityId { get; set; } = "";
    public string DistrictId { get; set; } = "";
    public string SchoolId { get; set; } = "";
    public string GradeId { get; set; } = "";
    public string ClassId { get; set; } = "";
    public string Status { get; set; } = "Unapproved";
    public string Avatar { get; set; } = "";
    public List<string> KdbSubjects { get; set; } = new();
}

public class MessageRec { public int Id { get; set; } public int UserId { get; set; } public string Title { get; set; } public string Msg { get; set; } public string Type { get; set; } public DateTime CreatedOn { get; set; } public string Status { get; set; } = "UnRead"; }

public class State
{
    public List<Area> Provinces { get; set; } = new();
    public List<string> Genders { get; set; } = new();
    public List<SchoolRec> Schools { get; set; } = new();
    public List<UserRec> Users { get; set; } = new();
    public List<MessageRec> Messages { get; set; } = new();

    // Not in the seed: sessions (cookie value -> user id), codes sent (phone or account -> code), stored files.
    public readonly Dictionary<string, int> Sessions = new();
    public readonly Dictionary<string, string> Codes = new();
    public readonly Dictionary<string, byte[]> Files = new();

    public static State Load(string path) =>
        JsonSerializer.Deserialize<State>(File.ReadAllText(path));

    public IEnumerable<Area> Cities => Provinces.SelectMany(p => p.Children);
    public IEnumerable<Area> Districts => Cities.SelectMany(c => c.Children);
    public SchoolRec School(string id) => Schools.FirstOrDefault(s => s.Id == id);
    public GradeRec Grade(UserRec u) => School(u.SchoolId)?.Grades.FirstOrDefault(g => g.Id == u.GradeId);
    public Named Class(UserRec u) => Grade(u)?.Classes.FirstOrDefault(c => c.Id == u.ClassId);
    public string AreaName(IEnumerable<Area> areas, string id) => areas.FirstOrDefault(a => a.Id == id)?.Name ?? "";
}
