/*
 * Service lifetimes: Transient 0, Scope 1, Singleton 2, chosen when registering.
 */
namespace PelvoNia.Web.TELLETIX;

public enum LifeTime
{
    Transient = 0,
    Scope = 1,
    Singleton = 2,
}
