using System.Threading.Tasks;
using BrireRel.Model;

namespace BrireRel.ViewModels
{
    /// <summary>
    /// The cities of one province, for the area choice.
    /// </summary>
    public class RegisterDetailCityViewModel : FilterListViewModel<City>
    {
        public static string CityPropertyName = ItemsPropertyName;

        public string Province { get; set; }

        public Task LoadData()
        {
            return Load(() => _service.Cities(Province));
        }
    }
}
