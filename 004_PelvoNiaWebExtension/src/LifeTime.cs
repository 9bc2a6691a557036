/*
 * Lifetimes accepted by the registration helpers; neither value maps to a singleton.
 */
using Microsoft.Extensions.DependencyInjection;

namespace PelvoNia.Web.Extension
{
    public enum LifeTime
    {
        Transient,
        Scope
    }
}
