/*
 * Fetches the option lists behind a chain of filter pickers, where most lists are narrowed by
 * values picked from an earlier one: a province gives cities, a city gives districts, a city and
 * district give schools, and a school id gives grades, subjects and knowledge groups, with a grade
 * id also giving classes. Each method joins a path constant with its query values, each passed
 * through RegisterService.EscapeQueryValue, and hands the string to
 * HttpClientExtensions.GetWithToken. The task is returned without being awaited here, so callers
 * await it and handle its result or exception.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BrireRel.Model;
using BrireRel.Network;
using BrireRel.Repository.Abstract;

namespace BrireRel.Repository.Concrete
{
    /// <summary>
    /// Paths (GET under WEB_SERVICE_ADDRESS, session cookie sent; each reply a list of {Text, Value}):
    /// /Filter/Genders, /Filter/Provinces, /Filter/Cities?province=, /Filter/Districts?city=,
    /// /Filter/Schools?city=&amp;district=, /Filter/Grades?schoolId=&amp;metaType=,
    /// /Filter/Classes?schoolId=&amp;gradeId=, /Filter/Subjects?schoolId=&amp;metaType=,
    /// /Filter/KnowledgeGroups?schoolId=&amp;metaType=
    /// </summary>
    public class FilterService : IFilterService
    {
        /// <summary>
        /// Relative paths only, with no '?': each method appends its own query string to them.
        /// </summary>
        private const string SERVICE_GENDERS = "/Filter/Genders";
        private const string SERVICE_PROVINCES = "/Filter/Provinces";
        private const string SERVICE_CITIES = "/Filter/Cities";
        private const string SERVICE_DISTRICTS = "/Filter/Districts";
        private const string SERVICE_SCHOOLS = "/Filter/Schools";
        private const string SERVICE_GRADES = "/Filter/Grades";
        private const string SERVICE_CLASSES = "/Filter/Classes";
        private const string SERVICE_SUBJECTS = "/Filter/Subjects";
        private const string SERVICE_KNOWLEDGE_GROUPS = "/Filter/KnowledgeGroups";

        public Task<ServiceResponse<IEnumerable<Gender>>> Genders()
        {
            return HttpClientExtensions.GetWithToken<IEnumerable<Gender>>(SERVICE_GENDERS);
        }

        /// <summary>
        /// The start of the location chain; a value from this list feeds Cities.
        /// </summary>
        public Task<ServiceResponse<IEnumerable<Province>>> Provinces()
        {
            return HttpClientExtensions.GetWithToken<IEnumerable<Province>>(SERVICE_PROVINCES);
        }

        public Task<ServiceResponse<IEnumerable<City>>> Cities(string province)
        {
            return HttpClientExtensions.GetWithToken<IEnumerable<City>>(SERVICE_CITIES + "?province=" + RegisterService.EscapeQueryValue(province));
        }

        public Task<ServiceResponse<IEnumerable<District>>> Districts(string city)
        {
            return HttpClientExtensions.GetWithToken<IEnumerable<District>>(SERVICE_DISTRICTS + "?city=" + RegisterService.EscapeQueryValue(city));
        }

        public Task<ServiceResponse<IEnumerable<School>>> Schools(string city, string district)
        {
            // Both city and district are sent; the '&' joining them is literal, while the two
            // values are escaped.
            return HttpClientExtensions.GetWithToken<IEnumerable<School>>(SERVICE_SCHOOLS + "?city=" + RegisterService.EscapeQueryValue(city) + "&district=" + RegisterService.EscapeQueryValue(district));
        }

        /// <summary>
        /// The arguments are named school and gradeParameter here but go out as schoolId and
        /// metaType, the same pair that Subjects and KnowledgeGroups send.
        /// </summary>
        public Task<ServiceResponse<IEnumerable<Grade>>> Grades(string school, string gradeParameter)
        {
            return HttpClientExtensions.GetWithToken<IEnumerable<Grade>>(SERVICE_GRADES + "?schoolId=" + RegisterService.EscapeQueryValue(school) + "&metaType=" + RegisterService.EscapeQueryValue(gradeParameter));
        }

        public Task<ServiceResponse<IEnumerable<Class>>> Classes(string schoolId, string gradeId)
        {
            // Needs both a school id and a grade id, so a school and a grade must be picked before
            // classes can be listed.
            return HttpClientExtensions.GetWithToken<IEnumerable<Class>>(SERVICE_CLASSES + "?schoolId=" + RegisterService.EscapeQueryValue(schoolId) + "&gradeId=" + RegisterService.EscapeQueryValue(gradeId));
        }

        public Task<ServiceResponse<IEnumerable<SubjectFilter>>> Subjects(string schoolId, string metaType)
        {
            return HttpClientExtensions.GetWithToken<IEnumerable<SubjectFilter>>(SERVICE_SUBJECTS + "?schoolId=" + RegisterService.EscapeQueryValue(schoolId) + "&metaType=" + RegisterService.EscapeQueryValue(metaType));
        }

        public Task<ServiceResponse<IEnumerable<KnowledgeGroup>>> KnowledgeGroups(string schoolId, string metaType)
        {
            // Same query shape as Subjects, differing only in path and element type.
            return HttpClientExtensions.GetWithToken<IEnumerable<KnowledgeGroup>>(SERVICE_KNOWLEDGE_GROUPS + "?schoolId=" + RegisterService.EscapeQueryValue(schoolId) + "&metaType=" + RegisterService.EscapeQueryValue(metaType));
        }
    }
}
