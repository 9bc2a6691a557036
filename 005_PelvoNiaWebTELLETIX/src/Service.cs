/*
 * Class attribute marking types for RouteService to map; LifeTime defaults to Scope. With
 * Inherited = false, derived classes must carry it themselves.
 */
using System;

namespace PelvoNia.Web.TELLETIX
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class Service : Attribute
    {
        public LifeTime LifeTime { get; init; }
        public Service()
        {
            LifeTime = LifeTime.Scope;
        }
        public Service(LifeTime lifeTime)
        {
            LifeTime = lifeTime;
        }
    }
}
