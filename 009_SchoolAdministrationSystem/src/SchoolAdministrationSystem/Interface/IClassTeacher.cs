/*
 * Declares the operations a ClassTeacher service must supply. Request-model instances flow in
 * through _add and _update, and results flow out either as JsonResponse or as
 * ResponseModels.ClassTeacher sequences, with an ApiContext threaded through every call.
 */
using PelvoNia.Web.TELLETIX.Http;
using System.Collections.Generic;
using SchoolAdministrationSystem.RequestModels;

namespace SchoolAdministrationSystem.Interface
{
    public interface IClassTeacher
    {
        JsonResponse _add(ApiContext context, ClassTeacher model);
        JsonResponse _update(ApiContext context, ClassTeacher model);
        JsonResponse _get(ApiContext context, string id);
        JsonResponse _gets(ApiContext context);
        /// <summary>
        /// Adds a status string to _gets and yields typed records rather than a response object. It
        /// can share the name only because its parameter list differs from the one above.
        /// </summary>
        IEnumerable<SchoolAdministrationSystem.ResponseModels.ClassTeacher> _gets(ApiContext context, string status);
        IEnumerable<ResponseModels.ClassTeacher> _getClassTeacher(ApiContext context);
        JsonResponse _getstats(ApiContext context);
        JsonResponse _search(ApiContext context, string value);
        string Total(ApiContext context);
        IEnumerable<int> Pagination(ApiContext context);
        JsonResponse _paging(ApiContext context, string pageNumber);
        IEnumerable<ResponseModels.ClassTeacher> _getPaging(ApiContext context, string pageNumber);
    }
}
