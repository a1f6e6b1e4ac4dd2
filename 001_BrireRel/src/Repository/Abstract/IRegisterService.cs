using BrireRel.Model;
using BrireRel.Network;
using System.Threading.Tasks;

namespace BrireRel.Repository.Abstract
{
    /// <summary>
    /// Account calls. IsKDB is asked per subject, and the list view model treats any error as
    /// false.
    /// </summary>
    public interface IRegisterService
    {
        Task<ServiceResponse<User>> Register(User user);
        Task<ServiceResponse<bool>> PostUserDetail(UserDetail userDetail);
        Task<ServiceResponse<UserDetail>> Login(User user);
        Task<ServiceResponse<bool>> SendSMS(string phoneNumber, string code);
        Task<ServiceResponse<User>> RetrieveCode(string accountName);
        Task<ServiceResponse<bool>> ResetPassword(string accountName, string password, string code);

        Task<ServiceResponse<bool>> ValidCookie();
        Task<ServiceResponse<bool>> Logoff();
        Task<ServiceResponse<bool>> IsKDB(string subjectId);
        Task<ServiceResponse<UserDetail>> GetUser(string userId);
        Task<ServiceResponse<bool>> GetChangeCellCode(string cellNumber);
        Task<ServiceResponse<bool>> PostPhoneNumber(VerifyPhoneNumber phoneNumber);

        /// <summary>
        /// The homeroom teacher's class calls: hand the class representative (KDB) role from one
        /// member to another, accept or refuse a student's request to join the class.
        /// </summary>
        Task<ServiceResponse<bool>> SetKdb(string newKdbId, string oldKdbId);
        Task<ServiceResponse<bool>> SetMemberRequest(string userId);
        Task<ServiceResponse<bool>> SetMemberRefuse(string userId);
    }
}
