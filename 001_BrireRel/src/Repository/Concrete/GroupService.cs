/*
 * Wraps three group endpoints of a remote service: listing a teacher's classes, fetching one
 * class's details, and posting an edited group. Each method builds its own HttpClient over a new
 * cookie container, awaits PostHttpContentWithToken with a relative endpoint path and a body,
 * disposes the client, and returns the typed ServiceResponse unchanged. No state is shared between
 * calls.
 */
using BrireRel.Model;
using BrireRel.Network;
using BrireRel.Repository.Abstract;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace BrireRel.Repository.Concrete
{
    public class GroupService : IGroupService
    {
        /// <summary>
        /// Relative paths, each passed as the endpoint argument of PostHttpContentWithToken.
        /// </summary>
        private const string SERVICE_TEACHER_CLASSES = "/Group/GetClasses";

        private const string SERVICE_GET_CLASS_DETAIL = "/Group/GetClassInfo";

        private const string SERVICE_POST_GROUP_INFO = "/Group/EditGroup";


        public async Task<ServiceResponse<IEnumerable<TeacherClass>>> GetTeacherClasses()
        {
            // A fresh cookie container per call means no cookies carry over from earlier requests.
            var cookieContainer = new CookieContainer();
            var handler = new HttpClientHandler { CookieContainer = cookieContainer };
            var client = new HttpClient(handler);

            // Posts a null body; the service replies with the teacher's classes.
            var result = await client.PostHttpContentWithToken<ServiceResponse<IEnumerable<TeacherClass>>>(
                SERVICE_TEACHER_CLASSES, null);
            client.Dispose();

            return result;
        }

        public async Task<ServiceResponse<ClassDetail>> GetClassDetail(string classId)
        {
            var cookieContainer = new CookieContainer();
            var handler = new HttpClientHandler { CookieContainer = cookieContainer };
            var client = new HttpClient(handler);

            // The id is wrapped in a ClassDetailPostModel rather than sent bare, so the body is an
            // object holding ClassId.
            var result = await client.PostHttpContentWithToken<ServiceResponse<ClassDetail>>(
                SERVICE_GET_CLASS_DETAIL,
                new ClassDetailPostModel
                {
                    ClassId = classId
                });
            client.Dispose();

            return result;
        }


        public async Task<ServiceResponse<bool>> PostGroupInfo(Group group)
        {
            var cookieContainer = new CookieContainer();
            var handler = new HttpClientHandler { CookieContainer = cookieContainer };
            var client = new HttpClient(handler);

            // The Group itself is the body, and the bool response is returned as-is to the caller.
            var result = await client.PostHttpContentWithToken<ServiceResponse<bool>>(
                   SERVICE_POST_GROUP_INFO,
                   group);
            client.Dispose();

            return result;
        }

    }
}
