/*
 * Loads the schools of the set City and District into the inherited Items; Items stays as it was
 * when no list comes back.
 */
using System.Threading.Tasks;
using BrireRel.Model;

namespace BrireRel.ViewModels
{
    /// <summary>
    /// The schools of a city and district.
    /// </summary>
    public class RegisterDetailSchoolViewModel : FilterListViewModel<School>
    {
        public static string SchoolPropertyName = ItemsPropertyName;

        public string City { get; set; }
        public string District { get; set; }

        public Task LoadData()
        {
            return Load(() => _service.Schools(City, District));
        }
    }
}
