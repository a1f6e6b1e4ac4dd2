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
    public List<int> Favourites { get; set; } = new();
}

public class MessageRec { public int Id { get; set; } public int UserId { get; set; } public string Title { get; set; } public string Msg { get; set; } public string Type { get; set; } public DateTime CreatedOn { get; set; } public string Status { get; set; } = "UnRead"; }

// An exam, homework or practice a teacher released to a class; Deadline null = open until submitted.
public class QuestionRec { public int Id { get; set; } public string Type { get; set; } public string Content { get; set; } public string CorrectAnswer { get; set; } public double Value { get; set; } public List<string> Kps { get; set; } = new(); }
public class ExamRec
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string SchoolId { get; set; }
    public string ClassId { get; set; }
    public string SubjectId { get; set; }
    public string ExamType { get; set; } = "Exam";
    public DateTime Releasedate { get; set; }
    public DateTime? Deadline { get; set; }
    public int LimitMinutes { get; set; }
    public List<QuestionRec> Questions { get; set; } = new();
}
// A student's answer sheet: answers and teacher's marks by question id.
public class AnswerRec
{
    public int Id { get; set; }
    public int ExamId { get; set; }
    public int UserId { get; set; }
    public Dictionary<int, List<string>> Answers { get; set; } = new();
    public Dictionary<int, double> Marks { get; set; } = new();
    public int UsedSeconds { get; set; }
    public bool Submitted { get; set; }
    public bool Opened { get; set; }
}
// A class representative's answer card (Status Draft, or Released once sent to the teacher).
public class CardDetail { public string QuestionType { get; set; } public int Count { get; set; } public double Score { get; set; } }
public class KdbCardRec { public int Id { get; set; } public int UserId { get; set; } public string Name { get; set; } public string Content { get; set; } public int SubjectId { get; set; } public int Minites { get; set; } public string ExamType { get; set; } = "Exam"; public DateTime CreatedOn { get; set; } public string Status { get; set; } = "Draft"; public List<CardDetail> ExamDetail { get; set; } = new(); }

public class State
{
    public List<Area> Provinces { get; set; } = new();
    public List<string> Genders { get; set; } = new();
    public List<SchoolRec> Schools { get; set; } = new();
    public List<UserRec> Users { get; set; } = new();
    public List<MessageRec> Messages { get; set; } = new();
    public List<ExamRec> Exams { get; set; } = new();
    public List<AnswerRec> Sheets { get; set; } = new();
    public List<KdbCardRec> KdbCards { get; set; } = new();

    // Not in the seed: sessions (cookie value -> user id), codes sent (phone or account -> code), stored files.
    public readonly Dictionary<string, int> Sessions = new();
    public readonly Dictionary<string, string> Codes = new();
    public readonly Dictionary<string, byte[]> Files = new();

    public static State Load(string path)
    {
        var text = File.ReadAllText(path);
        var s = JsonSerializer.Deserialize<State>(text);
        // Every /Files/x.png the seed names (subject icons, question pictures, answer photos) gets a placeholder picture.
        foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(text, @"/Files/([\w\-]+\.png)"))
            s.Files[m.Groups[1].Value] = Png.Placeholder(m.Groups[1].Value);
        foreach (var e in s.Exams) s.Release(e);
        return s;
    }

    /// <summary>Releasing gives each student of the class a notice; one who already opened the exam has read it.</summary>
    public void Release(ExamRec e)
    {
        var kind = e.ExamType == "HomeWork" ? "作业" : e.ExamType == "Practice" ? "练习" : "考试";
        var subject = School(e.SchoolId)?.Subjects.FirstOrDefault(x => x.Id == e.SubjectId)?.Name ?? "";
        foreach (var u in ClassStudents(e))
            Notify(u.Id, "Exam", "新" + kind, $"{subject}{kind}《{e.Name}》已发布", e.Releasedate).Status = Sheet(e.Id, u.Id)?.Opened == true ? "Read" : "UnRead";
    }

    public MessageRec Notify(int userId, string type, string title, string msg, DateTime on)
    {
        var m = new MessageRec { Id = Messages.Count == 0 ? 1 : Messages.Max(x => x.Id) + 1, UserId = userId, Type = type, Title = title, Msg = msg, CreatedOn = on };
        Messages.Add(m);
        return m;
    }

    public IEnumerable<UserRec> ClassStudents(ExamRec e) => Users.Where(u => u.Role == "Student" && u.SchoolId == e.SchoolId && u.ClassId == e.ClassId);
    public AnswerRec Sheet(int examId, int userId) => Sheets.FirstOrDefault(a => a.ExamId == examId && a.UserId == userId);

    public IEnumerable<Area> Cities => Provinces.SelectMany(p => p.Children);
    public IEnumerable<Area> Districts => Cities.SelectMany(c => c.Children);
    public SchoolRec School(string id) => Schools.FirstOrDefault(s => s.Id == id);
    public GradeRec Grade(UserRec u) => School(u.SchoolId)?.Grades.FirstOrDefault(g => g.Id == u.GradeId);
    public Named Class(UserRec u) => Grade(u)?.Classes.FirstOrDefault(c => c.Id == u.ClassId);
    public string AreaName(IEnumerable<Area> areas, string id) => areas.FirstOrDefault(a => a.Id == id)?.Name ?? "";
}

/// <summary>Writes a small solid-coloured PNG, its colour taken from the name.</summary>
public static class Png
{
    public static byte[] Placeholder(string name, int size = 24)
    {
        var h = (uint)name.Aggregate(17, (a, c) => a * 31 + c);
        var raw = new byte[size * (size * 3 + 1)];
        for (var y = 0; y < size; y++)
            for (var x = 0; x < size; x++)
            { var i = y * (size * 3 + 1) + 1 + x * 3; raw[i] = (byte)h; raw[i + 1] = (byte)(h >> 8); raw[i + 2] = (byte)(h >> 16); }
        using var z = new MemoryStream();
        using (var zs = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Optimal)) zs.Write(raw);
        var ihdr = new byte[13];
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(ihdr, size);
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), size);
        ihdr[8] = 8; ihdr[9] = 2; // 8-bit RGB
        using var o = new MemoryStream();
        o.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        Chunk(o, "IHDR", ihdr); Chunk(o, "IDAT", z.ToArray()); Chunk(o, "IEND", Array.Empty<byte>());
        return o.ToArray();
    }

    static void Chunk(Stream o, string type, byte[] data)
    {
        var b = new byte[4];
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(b, data.Length); o.Write(b);
        var td = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        o.Write(td);
        uint crc = 0xFFFFFFFF;
        foreach (var x in td) { crc ^= x; for (var k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1)); }
        System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(b, ~crc); o.Write(b);
    }
}
