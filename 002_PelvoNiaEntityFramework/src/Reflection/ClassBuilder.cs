/*
 * Creates objects whose classes are emitted at runtime. CreateObject keeps one Property per name,
 * GetType finds or emits a class of that shape, and DefineProperty gives the class a private field
 * with a get/set pair for each property. Emitted types are cached in a static dictionary shared by
 * every ClassBuilder, so objects of the same shape reuse one type.
 */
using System.Reflection;
using System.Reflection.Emit;

namespace PelvoNia.Reflection
{
    /// <summary>
    /// Builds objects of runtime types that have a public property for each Property given.
    /// </summary>
    public class ClassBuilder
    {
        /// <summary>
        /// AssemblyBuilderAccess.Run keeps emitted types loaded for the life of the process; the
        /// cache below is what stops them from piling up.
        /// </summary>
        private static readonly ModuleBuilder moduleBuilder = AssemblyBuilder
            .DefineDynamicAssembly(new AssemblyName("PelvoNia.Reflection.Runtime"), AssemblyBuilderAccess.Run)
            .DefineDynamicModule("PelvoNia.Reflection.Runtime");
        /// <summary>
        /// Keyed by type name plus each property's name and type, and read and written only under
        /// its own lock.
        /// </summary>
        private static readonly Dictionary<string, Type> types = new();
        private readonly string typeName;

        public ClassBuilder(string typeName)
        {
            this.typeName = typeName;
        }

        /// <summary>
        /// Creates an object with the properties set. When a name is given more than once, the
        /// last one wins.
        /// </summary>
        public object CreateObject(List<Property> properties)
        {
            // Later entries overwrite earlier ones, so [Id=1, Id=2] yields one Id property holding
            // 2.
            var last = new Dictionary<string, Property>();
            foreach (Property property in properties)
            {
                last[property.Name] = property;
            }
            Type type = GetType(last.Values);
            object instance = Activator.CreateInstance(type);
            foreach (Property property in last.Values)
            {
                // A value that does not fit the declared Type makes SetValue throw; a null Type
                // becomes object, which accepts any value.
                type.GetProperty(property.Name).SetValue(instance, property.Value);
            }
            return instance;
        }

        private Type GetType(IEnumerable<Property> properties)
        {
            // For typeName "Row" with Id:int and Name with no Type, the key is "Row|Id:<int's
            // assembly-qualified name>|Name:<object's>". Property order is part of the key, so the
            // same names in another order emit a second type.
            string key = typeName + "|" + string.Join("|", properties.Select(x => x.Name + ":" + (x.Type ?? typeof(object)).AssemblyQualifiedName));
            lock (types)
            {
                if (types.TryGetValue(key, out Type type))
                {
                    return type;
                }
                // Using the cache count as a suffix gives each new type a distinct name in the
                // shared module, such as Row_0 and then Row_1.
                TypeBuilder typeBuilder = moduleBuilder.DefineType(typeName + "_" + types.Count, TypeAttributes.Public | TypeAttributes.Class);
                foreach (Property property in properties)
                {
                    DefineProperty(typeBuilder, property.Name, property.Type ?? typeof(object));
                }
                type = typeBuilder.CreateType();
                types.Add(key, type);
                return type;
            }
        }

        private static void DefineProperty(TypeBuilder typeBuilder, string name, Type type)
        {
            FieldBuilder field = typeBuilder.DefineField("_" + name, type, FieldAttributes.Private);
            PropertyBuilder property = typeBuilder.DefineProperty(name, PropertyAttributes.None, type, null);
            MethodAttributes attributes = MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig;

            // The getter loads this and returns the backing field.
            MethodBuilder getter = typeBuilder.DefineMethod("get_" + name, attributes, type, Type.EmptyTypes);
            ILGenerator getIL = getter.GetILGenerator();
            getIL.Emit(OpCodes.Ldarg_0);
            getIL.Emit(OpCodes.Ldfld, field);
            getIL.Emit(OpCodes.Ret);

            // The setter stores its single argument into the backing field.
            MethodBuilder setter = typeBuilder.DefineMethod("set_" + name, attributes, null, new[] { type });
            ILGenerator setIL = setter.GetILGenerator();
            setIL.Emit(OpCodes.Ldarg_0);
            setIL.Emit(OpCodes.Ldarg_1);
            setIL.Emit(OpCodes.Stfld, field);
            setIL.Emit(OpCodes.Ret);

            // Attaching the accessors is what lets type.GetProperty(...).SetValue find and call
            // the setter.
            property.SetGetMethod(getter);
            property.SetSetMethod(setter);
        }
    }
}
