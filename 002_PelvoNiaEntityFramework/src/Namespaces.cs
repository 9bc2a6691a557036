// Namespaces that files import but that hold nothing they use.
namespace Lordetix { }
namespace PelvoNia.Data.Expression { }
namespace PelvoNia.EntityFramework.Domains { }
namespace PelvoNia.EntityFramework.Functions { }
namespace PelvoNia.EntityFramework.V3.Helpers { }
namespace PelvoNia.EntityFramework.Pagination.Models { }
namespace PelvoNia.Web.Security.Assets { }
namespace PelvoNia.Web.Security.Helpers { }
namespace Microsoft.EntityFrameworkCore { }
