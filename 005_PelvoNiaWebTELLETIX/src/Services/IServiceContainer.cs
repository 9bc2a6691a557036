/*
 * Contract for a lightweight registry of RuntimeService records, each a class, an interface and a
 * lifetime, that callers can enumerate; ServiceContainer implements it.
 */
namespace PelvoNia.Web.TELLETIX.Services;

using System;
using System.Collections;
using System.Collections.Generic;

public interface IServiceContainer : IEnumerable<RuntimeService>
{
    void AddScope<TClass, TInterface>(Func<TClass> option = null) where TClass : class, TInterface;
    /// <summary>
    /// In ServiceContainer the one-type overloads register the class as its own interface, and the
    /// optional factory only decides which concrete type is recorded.
    /// </summary>
    void AddScope<TClass>(Func<TClass> option = null) where TClass : class;
    void AddSignleton<TClass, TInterface>(Func<TClass> option = null) where TClass : class, TInterface;
    void AddSignleton<TClass>(Func<TClass> option = null) where TClass : class;
    void AddTransient<TClass, TInterface>(Func<TClass> option = null) where TClass : class, TInterface;
    void AddTransient<TClass>(Func<TClass> option = null) where TClass : class;
    void AddScope(Type Class, Type InterFace, Func<object> option = null);
    void AddSignleton(Type Class, Type InterFace, Func<object> option = null);
    void AddTransient(Type Class, Type InterFace, Func<object> option = null);
    void Remove<TClass>() where TClass : class;
    void Remove(object item);
}
