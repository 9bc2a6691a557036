/*
 * Specifies the operations a Message service must provide: add, lookup by id, listing, stats,
 * search and paging. Each takes an ApiContext, and typed reads return ResponseModels.Message.
 */
using PelvoNia.Web.TELLETIX.Http;
using System.Collections.Generic;
using SchoolAdministrationSystem.RequestModels;

namespace SchoolAdministrationSystem.Interface
{
    public interface IMessage
    {
        JsonResponse _add(ApiContext context, Message model);
        JsonResponse _get(ApiContext context, string id);
        JsonResponse _gets(ApiContext context);
        IEnumerable<ResponseModels.Message> _getMessage(ApiContext context);
        JsonResponse _getstats(ApiContext context);
        JsonResponse _search(ApiContext context, string value);
        string Total(ApiContext context);
        IEnumerable<int> Pagination(ApiContext context);
        /// <summary>
        /// The page number arrives as text, so parsing is the implementer's task.
        /// </summary>
        JsonResponse _paging(ApiContext context, string pageNumber);
        IEnumerable<ResponseModels.Message> _getPaging(ApiContext context, string pageNumber);
    }
}
