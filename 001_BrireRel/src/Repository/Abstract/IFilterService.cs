/*
 * Declares the server lookups behind cascading location and school choices. Each call takes the
 * key picked one level up: cities need a province, districts a city, schools a city and district,
 * grades a school, and classes a school and grade. Subjects and knowledge groups take a school and
 * a meta type string.
 */
using BrireRel.Model;
using BrireRel.Network;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BrireRel.Repository.Abstract
{
    public interface IFilterService
    {
        Task<ServiceResponse<IEnumerable<Gender>>> Genders();

        Task<ServiceResponse<IEnumerable<Province>>> Provinces();

        Task<ServiceResponse<IEnumerable<City>>> Cities(string province);

        Task<ServiceResponse<IEnumerable<District>>> Districts(string city);

        Task<ServiceResponse<IEnumerable<School>>> Schools(string city, string district);

        Task<ServiceResponse<IEnumerable<Grade>>> Grades(string school, string gradeParameter);

        Task<ServiceResponse<IEnumerable<Class>>> Classes(string schoolId, string gradeId);

        Task<ServiceResponse<IEnumerable<SubjectFilter>>> Subjects(string schoolId, string metaType);

        Task<ServiceResponse<IEnumerable<KnowledgeGroup>>> KnowledgeGroups(string schoolId, string metaType);

    }
}
