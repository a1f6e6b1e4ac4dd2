/*
 * Loads a grade's classes through the filter service into the inherited Items, from the SchoolId
 * and GradeId the caller sets before LoadData.
 */
using System.Threading.Tasks;
using BrireRel.Model;

namespace BrireRel.ViewModels
{
    /// <summary>
    /// The classes of a school's grade.
    /// </summary>
    public class RegisterDetailClassViewModel : FilterListViewModel<Class>
    {
        public static string ClassPropertyName = ItemsPropertyName;

        public string SchoolId { get; set; }
        public string GradeId { get; set; }

        public Task LoadData()
        {
            return Load(() => _service.Classes(SchoolId, GradeId));
        }
    }
}
