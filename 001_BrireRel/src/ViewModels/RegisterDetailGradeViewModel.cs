/*
 * Loads a school's grades into the inherited Items; SchoolId must be set first, and the service
 * also gets the fixed ConstantValue grade parameter.
 */
using System.Threading.Tasks;
using BrireRel.Helpers;
using BrireRel.Model;

namespace BrireRel.ViewModels
{
    /// <summary>
    /// The grades of a school.
    /// </summary>
    public class RegisterDetailGradeViewModel : FilterListViewModel<Grade>
    {
        public static string GradePropertyName = ItemsPropertyName;

        public string SchoolId { get; set; }

        public Task LoadData()
        {
            return Load(() => _service.Grades(SchoolId, ConstantValue.WEB_SERVICE_PARAMETER_GRADE));
        }
    }
}
