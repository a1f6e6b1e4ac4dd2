using System.Threading.Tasks;
using BrireRel.Model;

namespace BrireRel.ViewModels
{
    /// <summary>
    /// The districts of one city, the last step of the area choice.
    /// </summary>
    public class RegisterDetailAreaViewModel : FilterListViewModel<District>
    {
        public static string DistrictPropertyName = ItemsPropertyName;

        public string City { get; set; }

        public Task LoadData()
        {
            return Load(() => _service.Districts(City));
        }
    }
}
