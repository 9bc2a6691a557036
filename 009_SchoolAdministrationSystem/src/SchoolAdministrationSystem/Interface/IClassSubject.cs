/*
 * Sets out the contract for ClassSubject services. Writes accept the request-side ClassSubject,
 * while reads either come back inside JsonResponse or as ResponseModels.ClassSubject sequences,
 * depending on whether the caller wants a ready response or data to process further.
 */
using PelvoNia.Web.TELLETIX.Http;
using System.Collections.Generic;
using SchoolAdministrationSystem.RequestModels;

namespace SchoolAdministrationSystem.Interface
{
    public interface IClassSubject
    {
        JsonResponse _add(ApiContext context, ClassSubject model);
        JsonResponse _update(ApiContext context, ClassSubject model);
        JsonResponse _get(ApiContext context, string id);
        JsonResponse _gets(ApiContext context);
        /// <summary>
        /// This overload narrows the listing by a status string and returns typed items instead of
        /// a JsonResponse. The overload is legal because its parameter list differs from the one
        /// above it.
        /// </summary>
        IEnumerable<SchoolAdministrationSystem.ResponseModels.ClassSubject> _gets(ApiContext context, string status);
        IEnumerable<ResponseModels.ClassSubject> _getClassSubject(ApiContext context);
        JsonResponse _getstats(ApiContext context);
        JsonResponse _search(ApiContext context, string value);
        string Total(ApiContext context);
        IEnumerable<int> Pagination(ApiContext context);
        JsonResponse _paging(ApiContext context, string pageNumber);
        IEnumerable<ResponseModels.ClassSubject> _getPaging(ApiContext context, string pageNumber);
    }
}
