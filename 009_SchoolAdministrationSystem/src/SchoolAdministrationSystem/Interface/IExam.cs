/*
 * Specifies the operations for Exam services. Writes accept the request-side Exam, JsonResponse
 * members return ready-made responses, and the remaining reads expose ResponseModels.Exam
 * sequences for callers that process the data themselves.
 */
using PelvoNia.Web.TELLETIX.Http;
using System.Collections.Generic;
using SchoolAdministrationSystem.RequestModels;

namespace SchoolAdministrationSystem.Interface
{
    public interface IExam
    {
        JsonResponse _add(ApiContext context, Exam model);
        JsonResponse _update(ApiContext context, Exam model);
        JsonResponse _get(ApiContext context, string id);
        JsonResponse _gets(ApiContext context);
        /// <summary>
        /// Overloads _gets with a status filter; the typed return is allowed because the parameter
        /// lists differ.
        /// </summary>
        IEnumerable<SchoolAdministrationSystem.ResponseModels.Exam> _gets(ApiContext context, string status);
        IEnumerable<ResponseModels.Exam> _getExam(ApiContext context);
        JsonResponse _getstats(ApiContext context);
        JsonResponse _search(ApiContext context, string value);
        string Total(ApiContext context);
        IEnumerable<int> Pagination(ApiContext context);
        /// <summary>
        /// pageNumber is a string here, so the implementer must parse it and handle values that are
        /// not numbers.
        /// </summary>
        JsonResponse _paging(ApiContext context, string pageNumber);
        IEnumerable<ResponseModels.Exam> _getPaging(ApiContext context, string pageNumber);
    }
}
