/*
 * Runs application methods as store tests after copying IsStoreExecuted into
 * ExecuteStore.IsExecuted, the flag Procedure checks before writing any statement. One Init scans
 * the entry assembly for methods marked TestStoreAttribute, calls EnsureCreateTable on the given
 * DbContext and builds each declaring type itself. The other resolves, from a provider built from
 * the service collection, registered implementations whose constructor takes a DbContext, then
 * runs their attributed or all public methods. Both fill arguments through CreateInstanceOrDefault
 * and log a failing method to the console before going on.
 */
using System;

using System.Linq;
using System.Reflection;
using PelvoNia.EntityFramework.Attributes;

using Microsoft.Extensions.DependencyInjection;


namespace PelvoNia.EntityFramework.Store;

public class StoreEngine
{
    /// <summary>
    /// The DbContext Init copies this flag and calls EnsureCreateTable only when it is true.
    /// </summary>
    public static bool IsStoreExecuted = true;


    public StoreEngine() { }

    /// <summary>
    /// it does it by it constructor object for obj code injector
    /// and it method parameters
    /// </summary>
    public static void Init(DbContext dbContext)
    {
        var entryAssembly =  Assembly.GetEntryAssembly();
        var types =  entryAssembly!.GetTypes();

        // Instance and static methods of any visibility are searched here.
        var methodsWithTestAttribute = types
             .SelectMany(t => t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic| BindingFlags.Static))
             .Where(m => m.GetCustomAttributes(typeof(TestStoreAttribute), true).Any())
             .ToList();
        if (IsStoreExecuted)
        {
                        
            
            ExecuteStore.IsExecuted = IsStoreExecuted;
            dbContext.EnsureCreateTable();

        }
        foreach (var method in methodsWithTestAttribute)
        {
          

            var declaringType = method.DeclaringType;
            var ctors = declaringType!.GetConstructors();
            
            object? instance = null;
            // A parameterless constructor wins. Otherwise the single dbContext argument needs a
            // constructor taking just a compatible DbContext, or CreateInstance throws; that
            // throw, like the one below, is outside the try and ends Init for all remaining
            // methods. A static method still needs such a type.
            if( ctors.Any(x=> x.GetParameters().Length == 0) ) 
            {
                instance = Activator.CreateInstance(method.DeclaringType!);
            }
            else if(ctors.Any(x => x.GetParameters().Any(y=> typeof(DbContext).IsAssignableFrom(y.ParameterType))))
            {
                instance = Activator.CreateInstance(method.DeclaringType!, dbContext);
            }

            if (instance == null)
            {
                throw new Exception("the type must be parameterless or a type from DbContext as constructor");
            }



            var methodParams = method.GetParameters();
            var paramValues = methodParams
                .Select(p => CreateInstanceOrDefault(p.ParameterType,dbContext))
                .ToArray();

            try
            {
                Console.WriteLine("conducting store test on  "+method.Name);
                // Invoke wraps the method's own exception in TargetInvocationException, so the
                // logged message is the wrapper's and the inner exception holds the cause.
                method.Invoke(instance, paramValues!);
                Console.WriteLine("successfully conducted  "+method.Name);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Failed to invoke {method.Name}: {ex.Message}");
            }
        }

    }
     /// <summary>
     /// Only registrations with an ImplementationType count, and only those with a constructor
     /// parameter assignable to DbContext.
     /// </summary>
     public static void Init(IServiceCollection services , bool useStoreAttribute)
    {
        var decl = services
                .Where(x=> x.ImplementationType != null)
                .Select(x=> x.ImplementationType) 
                .Where(t => t.GetConstructors().Any(ctor => ctor.GetParameters().Any(p => typeof(DbContext).IsAssignableFrom(p.ParameterType))))
                .ToList();
        // Services come from a provider built from the collection as it stands at this call.
        var serviceProvider = services.BuildServiceProvider();
            

         if (decl.Any())
        {
            ExecuteStore.IsExecuted = IsStoreExecuted;
           
        }


        foreach (var type in decl)
        {
            if (type != null)
            {
                
                Console.WriteLine("Type: " + type.FullName);
                object? instance = null;
                // Resolution uses the first interface the type implements, if any, else the type
                // itself; a type that resolves to null under that key is skipped.
                var contract = type.GetInterfaces()?.FirstOrDefault();
                if (contract != null )
                {
                    instance = serviceProvider.GetService(contract);

                }
                else 
                {
                    instance = serviceProvider.GetService(type);
                }

                if (instance == null)
                {
                    continue;
                }
                // get the functions that has the attributes testStore
                IEnumerable<MethodInfo> methodsWithTestAttribute = new List<MethodInfo>();

                
                if(!useStoreAttribute){
                    // then all methods
                    Console.WriteLine("Conduct the Test on all methods");
                     // Public instance methods include those inherited from object, such as
                     // ToString and Equals, which are invoked too.
                     methodsWithTestAttribute = type.GetMethods(BindingFlags.Instance | BindingFlags.Public).ToList();
                     Console.WriteLine("Total method: "+methodsWithTestAttribute.Count().ToString());
                    
                }else{
                    Console.WriteLine("Using TestStore Attribute to conduct the Test");
                    // GetMethods without flags returns public instance and static methods, so a
                    // non-public marked method is not run here, unlike in the DbContext Init.
                    methodsWithTestAttribute = type.GetMethods().Where(m => m.GetCustomAttribute<TestStoreAttribute>() != null).ToList();
                    Console.WriteLine("Total method: "+methodsWithTestAttribute.Count().ToString());
                }

                foreach (var method in methodsWithTestAttribute)
                {
                    
                    var methodParams = method.GetParameters();
                    var paramValues = methodParams
                        .Select(p => CreateInstanceOrDefault(p.ParameterType,serviceProvider))
                        .ToArray();

                    try
                    {
                        Console.WriteLine("conducting store test on  "+method.Name);
                        method.Invoke(instance, paramValues!);
                        Console.WriteLine("successfully conducted  "+method.Name);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Failed to invoke {method.Name}: {ex.Message}");
                    }
                }

            }
        }
    }

    /// <summary>
    /// this is the case when the parameter type is validType try to create a default instance or return null
    /// </summary>
    public static object? CreateInstanceOrDefault(Type type, IServiceProvider serviceProvider)
    {
        // Value types get their default, e.g. 0 for int and null for int?. After that a registered
        // service is used, then a new instance of a concrete class with a public parameterless
        // constructor; otherwise null.
        if (type.IsValueType)
            return Activator.CreateInstance(type);

        var service = serviceProvider.GetService(type);
        if (service != null) return service;
        if (type.IsClass && !type.IsAbstract)
        {

            var ctor = type.GetConstructor(Type.EmptyTypes);

            if (ctor != null)
                return Activator.CreateInstance(type);
        }

        return null; // cannot instantiate
    }

      public static object? CreateInstanceOrDefault(Type type, DbContext dbContext)
    {
        if (type.IsValueType)
            return Activator.CreateInstance(type);
        Console.WriteLine(type.FullName);
        Console.WriteLine(type.IsAssignableTo(typeof(DbContext)));
        // A parameter typed DbContext or any subclass receives the given dbContext; if that object
        // is not of the subclass, Invoke throws and the caller logs it.
        if (type.IsAssignableTo(typeof(DbContext)) || type == typeof(DbContext)) return dbContext;
        if (type.IsClass && !type.IsAbstract)
        {

            var ctor = type.GetConstructor(Type.EmptyTypes);

            if (ctor != null)
                return Activator.CreateInstance(type);
        }

        return null; // cannot instantiate
    }
}
