/*
 * Declares the attendance operations an implementing class must supply, each taking the caller's
 * ApiContext. Members cover adding, lookup, search, stats, totals and paging, and some return a
 * JsonResponse while others return typed records or select options.
 */
using PelvoNia.Web.TELLETIX;
using PelvoNia.Web.TELLETIX.Http;
using SchoolAdministrationSystem.RequestModels;
using SchoolAdministrationSystem.ResponseModels;
using System.Collections.Generic;

namespace SchoolAdministrationSystem.Interface
{
    public interface IAttendance
    {
        /// <summary>
        /// Attendance is namespace-qualified because both RequestModels and ResponseModels are
        /// imported and each defines an Attendance type.
        /// </summary>
        JsonResponse _add(ApiContext context, RequestModels.Attendance model);
        JsonResponse _get(ApiContext context, string id);
        JsonResponse _gets(ApiContext context); 
        /// <summary>
        /// Overloads _gets: passing a status yields typed records instead of a JsonResponse.
        /// </summary>
        IEnumerable<ResponseModels.Attendance> _gets(ApiContext context, string status);
        IEnumerable<ResponseModels.Attendance> _getAttendance(ApiContext context);
        JsonResponse _getstats(ApiContext context); 
        JsonResponse _search(ApiContext context, string value);
        string Total(ApiContext context);

        IEnumerable<int> Pagination(ApiContext context);
        /// <summary>
        /// The page number arrives as a string.
        /// </summary>
        JsonResponse _paging(ApiContext context, string pageNumber);
        IEnumerable<ResponseModels.Attendance> _getPaging(ApiContext context, string pageNumber);
        IEnumerable<SelectOption> GetStudents(ApiContext context);
    }
}
