/*
 * Collects flat name/value pairs and builds a typed object from them, nesting prefixed fields into
 * related objects. Init puts names without an underscore straight into the main dictionary and
 * splits names like Customer_Name into group Customer, member Name. ToObject<T> turns each group
 * whose name matches a property with a Foreign KeyAttribute into an instance of that property's
 * type, stores it in the main dictionary, then fills a new T by property name. All Init calls must
 * come before ToObject, which empties the groups.
 */
using System.Dynamic;
using System.Reflection;
using PelvoNia.EntityFramework.Attributes;

namespace PelvoNia.EntityFramework
{
    internal class DynamicMapper
    {
        private readonly IDictionary<string, object> mainDictionary;
        Dictionary<string, IDictionary<string, object?>> dictionaryList;
        bool isRestructuring = false;
        public DynamicMapper()
        {
            mainDictionary = new Dictionary<string, object>();
            dictionaryList = new Dictionary<string, IDictionary<string, object?>>();
        }

        public void Init(string fieldName, object? value)
        {
            if (fieldName.Contains("_"))
            {
                // Only the first two parts are used, e.g. a_b_c gives group a and member b. A
                // member repeated within one group throws from Dictionary.Add.
                var splitted = fieldName.Split("_");
                dictionaryList.TryGetValue(splitted[0], out var group);
                if (group == null)
                {
                    group = new Dictionary<string, object?>();
                    group.Add(splitted[1], value);
                    dictionaryList.Add(splitted[0], group);
                }
                else
                {
                    group.Add(splitted[1], value);
                    dictionaryList.Remove(splitted[0]);
                    dictionaryList.Add(splitted[0], group);
                }
            }
            else
            {
                // A repeated top-level name keeps its first value.
                mainDictionary.TryAdd(fieldName, value);
            }
        }

        internal void ReStructuring(Type type)
        {
            foreach (var item in dictionaryList.Keys)
            {

                // Each group is assigned to the foreign property of the same name.
                var foreign = type.GetProperties().FirstOrDefault(x => IsForeignProperty(x) && x.Name == item);
                if (foreign != null)
                {
                    var newObj = BuildAnonymousClass(foreign.PropertyType, dictionaryList[item]);
                    mainDictionary.Remove(foreign.Name);
                    mainDictionary.Add(foreign.Name, newObj);
                }
                // Set whenever any group existed, matched or not, which lets BuildAnonymousClass
                // fill foreign-key properties.
                isRestructuring = true;
            }
            dictionaryList.Clear();
        }

        public T ToObject<T>()
        {
            ReStructuring(typeof(T));
            var instance = BuildAnonymousClass(typeof(T), mainDictionary, isRestructuring);
            return (T)instance;
        }

        internal bool IsForeignProperty(PropertyInfo propertyInfo)
        {
            var attribut = propertyInfo.GetCustomAttribute<KeyAttribute>();
            if (attribut == null) return false;
            if (attribut.Name == KeyName.Foreign) return true;
            return false;
        }

        internal object BuildAnonymousClass(Type type, IDictionary<string, object> dictionary, bool ignoreForeignKey = false)
        {
            var newObj = Activator.CreateInstance(type);
            if (newObj == null) throw new DatabaseException("the instance can not be created");
            var properties = type.GetProperties();
            foreach (var property in properties)
            {
                //check if the dictionary holds a value for the property
                bool hasvalue = dictionary.TryGetValue(property.Name, out var value);
                if (hasvalue)
                {
                    // DBNull becomes null before conversion; a nested object from ReStructuring
                    // already has the property type and passes through.
                    var convert = DbReader.ChangeType(DbReader.ConvertDBNull<object>(value, value?.GetType(), false), property.PropertyType);
                    var isFore = IsForeignProperty(property);
                    if (!isFore)
                    {
                        property.SetValue(newObj, convert);
                    }
                    else if (isFore && ignoreForeignKey)
                    {
                        // Reached only after ToObject found groups, so foreign-key properties
                        // otherwise stay unset.
                        property.SetValue(newObj, convert);
                    }

                }
            }
            return newObj;
        }

    }
}
