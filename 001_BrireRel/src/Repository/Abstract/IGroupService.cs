/*
 * Asynchronous group operations: list teacher classes, get one class's details by id and post
 * group info, each wrapped in a ServiceResponse.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BrireRel.Model;
using BrireRel.Network;

namespace BrireRel.Repository.Abstract
{
  public interface IGroupService
  {

    Task<ServiceResponse<IEnumerable<TeacherClass>>> GetTeacherClasses();

    Task<ServiceResponse<ClassDetail>> GetClassDetail(string classId);

    Task<ServiceResponse<bool>> PostGroupInfo(Group group);
  }
}
