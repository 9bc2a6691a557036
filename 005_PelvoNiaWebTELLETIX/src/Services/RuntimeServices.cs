/*
 * Keeps an in-memory, insertion-ordered list of service descriptions, each a class, an interface
 * and a lifetime, for callers such as ApplicationService to fill and then enumerate. Every add
 * method funnels into one of two private Add methods, which record a class only if no entry with
 * the same class exists, so the first registration of a class wins. Entries can be removed by
 * class, and enumeration returns the list's own enumerator.
 */
namespace PelvoNia.Web.TELLETIX.Services;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Plain record of one registration; Interface may be null or equal to Class.
/// </summary>
public class RuntimeService
{
    public Type Class { get; set; }

    public Type Interface { get; set; }

    public LifeTime LifeTime { get; set; }

    public RuntimeService(Type _class, Type _interface, LifeTime lifeTime)
    {
        Class = _class;
        Interface = _interface;
        LifeTime = lifeTime;
    }
}

public class ServiceContainer : IServiceContainer
{
    /// <summary>
    /// Changing the container while enumerating it makes the list enumerator throw
    /// InvalidOperationException.
    /// </summary>
    IList<RuntimeService> RuntimeServices;

    public ServiceContainer()
    {
        RuntimeServices = new List<RuntimeService>();
    }

    public void AddScope<TClass, TInterface>(Func<TClass> option = null) where TClass : class, TInterface
    {
        Add<TClass, TInterface>(LifeTime.Scope, option);
    }

    public void AddSignleton<TClass, TInterface>(Func<TClass> option = null) where TClass : class, TInterface
    {
        Add<TClass, TInterface>(LifeTime.Singleton, option);
    }

    public void AddTransient<TClass, TInterface>(Func<TClass> option = null) where TClass : class, TInterface
    {
        Add<TClass, TInterface>(LifeTime.Transient, option);
    }

    public void Remove<TClass>() where TClass : class
    {
        var ClassType = typeof(TClass);

        // When no entry matches, currentItem is null and List.Remove returns false without
        // throwing.
        var currentItem = RuntimeServices.FirstOrDefault(x => x.Class == ClassType);

        if (RuntimeServices != null)
        {
            RuntimeServices.Remove(currentItem);
        }
    }

    public void Remove(object item)
    {
        // Matches on the runtime type of the object passed, so a null item throws and a derived
        // instance does not match its base class's entry.
        var ClassType = item.GetType();

        var currentItem = RuntimeServices.FirstOrDefault(x => x.Class == ClassType);

        if(currentItem != null)
        {
            RuntimeServices.Remove(currentItem);
        }
    }

    private void Add<TClass, TInterface>(LifeTime lifeTime, Func<TClass> option = null) where TClass : class, TInterface
    {
        var ClassType = typeof(TClass);

        var InterfaceType = typeof(TInterface);

        // The factory runs once, right away, only to read the concrete type it returns; the
        // instance is then discarded. Example: Add<Base, IBase> with a factory returning Derived
        // records Derived.
        if (option != null)
        {
            var instance = option();

            ClassType = instance.GetType();
        }

        var service = RuntimeServices.FirstOrDefault(x => x.Class == ClassType);

        if (service == null)
        {
            RuntimeServices.Add(new RuntimeService(ClassType, InterfaceType, lifeTime));
        }
    }

    /// <summary>
    /// Non-generic twin of the method above; InterFace is stored as given, including null.
    /// </summary>
    private void Add(Type ClassType, Type InterFace, LifeTime lifeTime, Func<object> option = null)
    {
        if (option != null)
        {
            var instance = option();

            ClassType = instance.GetType();
        }

        var service = RuntimeServices.FirstOrDefault(x => x.Class == ClassType);

        if (service == null)
        {
            RuntimeServices.Add(new RuntimeService(ClassType, InterFace, lifeTime));
        }
    }

    public IEnumerator<RuntimeService> GetEnumerator()
    {
        return RuntimeServices.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return RuntimeServices.GetEnumerator();
    }

    public void AddScope(Type Class, Type InterFace, Func<object> option = null)
    {
        Add(Class, InterFace, LifeTime.Scope, option);
    }

    public void AddSignleton(Type Class, Type InterFace, Func<object> option = null)
    {
        Add(Class, InterFace, LifeTime.Singleton, option);
    }

    public void AddTransient(Type Class, Type InterFace, Func<object> option = null)
    {
        Add(Class, InterFace, LifeTime.Transient, option);
    }

    public void AddScope<TClass>(Func<TClass> option = null) where TClass : class
    {
        Add<TClass, TClass>(LifeTime.Scope, option);
    }

    public void AddSignleton<TClass>(Func<TClass> option = null) where TClass : class
    {
        Add<TClass, TClass>(LifeTime.Singleton, option);
    }

    public void AddTransient<TClass>(Func<TClass> option = null) where TClass : class
    {
        Add<TClass, TClass>(LifeTime.Transient, option);
    }
}
