/*
 * Sets out the contract for services over ClassCurr records. Writes take the unqualified ClassCurr
 * imported from RequestModels, and reads either wrap their result in JsonResponse or return
 * ResponseModels.ClassCurr sequences, so request and response shapes are separate classes.
 */
using PelvoNia.Web.TELLETIX.Http;
using System.Collections.Generic;
using SchoolAdministrationSystem.RequestModels;

namespace SchoolAdministrationSystem.Interface
{
    public interface IClassCurr
    {
        JsonResponse _add(ApiContext context, ClassCurr model);
        JsonResponse _update(ApiContext context, ClassCurr model);
        JsonResponse _get(ApiContext context, string id);
        JsonResponse _gets(ApiContext context);
        /// <summary>
        /// This overload of _gets adds a status string and returns a typed sequence rather than a
        /// JsonResponse. C# allows the different return type only because the parameter lists
        /// differ.
        /// </summary>
        IEnumerable<SchoolAdministrationSystem.ResponseModels.ClassCurr> _gets(ApiContext context, string status);
        IEnumerable<ResponseModels.ClassCurr> _getClassCurr(ApiContext context);
        JsonResponse _getstats(ApiContext context);
        JsonResponse _search(ApiContext context, string value);
        string Total(ApiContext context);
        IEnumerable<int> Pagination(ApiContext context);
        /// <summary>
        /// The page number arrives as a string, so parsing and range checks fall to the
        /// implementer.
        /// </summary>
        JsonResponse _paging(ApiContext context, string pageNumber);
        IEnumerable<ResponseModels.ClassCurr> _getPaging(ApiContext context, string pageNumber);
    }
}
