/*
 * Specifies the operations for Schools services. Writes accept the request-side Schools model,
 * while reads come back either as JsonResponse or as ResponseModels.Schools sequences, including a
 * status-filtered list and one page of results.
 */
using PelvoNia.Web.TELLETIX.Http;
using System.Collections.Generic;
using SchoolAdministrationSystem.RequestModels;

namespace SchoolAdministrationSystem.Interface
{
    public interface ISchools
    {
        JsonResponse _add(ApiContext context, Schools model);
        JsonResponse _update(ApiContext context, Schools model);
        JsonResponse _get(ApiContext context, string id);
        JsonResponse _gets(ApiContext context);
        /// <summary>
        /// This overload adds a status filter and yields typed records. It is allowed because its
        /// parameter list differs from the earlier _gets.
        /// </summary>
        IEnumerable<SchoolAdministrationSystem.ResponseModels.Schools> _gets(ApiContext context, string status);
        IEnumerable<ResponseModels.Schools> _getSchools(ApiContext context);
        JsonResponse _getstats(ApiContext context);
        JsonResponse _search(ApiContext context, string value);
        string Total(ApiContext context);
        IEnumerable<int> Pagination(ApiContext context);
        JsonResponse _paging(ApiContext context, string pageNumber);
        IEnumerable<ResponseModels.Schools> _getPaging(ApiContext context, string pageNumber);
    }
}
