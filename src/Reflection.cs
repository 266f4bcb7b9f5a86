/*
 * Wraps .NET reflection so that callers can build objects through hidden constructors and can
 * read, write or invoke instance fields, properties and methods by name. Each helper works on the
 * runtime type of the instance it is given. The base variants look on that type's direct base
 * class instead.
 */
using System;
using System.Reflection;

namespace IxviVex
{
    public class Reflection
    {
        /// <summary>
        /// Returns the new object, or null when no matching constructor exists.
        /// </summary>
        public static object invokeConstructor(Type objectType, Type[] argumentTypes, object[] argumentValues)
        {
            ConstructorInfo _constructorInfo = null;
            bool _constructorFound = false;
            object _result = null;
            {
                // Only non-public instance constructors are searched because Public is not in the
                // flags, and a public constructor is therefore not found. The argument types must
                // match a parameter list exactly for one to be chosen.
                _constructorInfo = objectType.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, argumentTypes, null);

                if (_constructorInfo == null)
                {
                    _constructorFound = false;
                }
                else
                {
                    _constructorFound = true;
                }
            }

            // When no constructor is found, nothing is invoked and null is returned rather than an
            // exception being thrown.
            if (_constructorFound == true)
            {
                _result = _constructorInfo.Invoke(argumentValues);
            }

            return _result;
        }

        /// <summary>
        /// Looks the field up on the direct base class, because private fields declared there are
        /// not found through the derived type. A name that matches no field makes InvokeMember
        /// throw.
        /// </summary>
        public static object getBaseMember(object instance, string MemberName)
        {
            return instance.GetType().BaseType.InvokeMember(MemberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetField | BindingFlags.NonPublic, null, instance, new object[] { });
        }

        /// <summary>
        /// Reads a property declared on the direct base class, including a non-public one, through
        /// the base type's lookup.
        /// </summary>
        public static object getBaseProperty(object instance, string MemberName)
        {
            return instance.GetType().BaseType.InvokeMember(MemberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.NonPublic, null, instance, new object[] { });
        }

        public static object getMember(object instance, string MemberName)
        {
            return instance.GetType().InvokeMember(MemberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetField | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy, null, instance, new object[] { });
        }

        public static object getProperty(object instance, string PropertyName)
        {
            return instance.GetType().InvokeMember(PropertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty | BindingFlags.NonPublic, null, instance, new object[] { });
        }

        /// <summary>
        /// Calls a method declared on the direct base class. The binder uses the runtime types of
        /// the arguments to choose among overloads.
        /// </summary>
        public static object invokeBaseMethod(object instance, string MemberName, object[] arguments)
        {
            return instance.GetType().BaseType.InvokeMember(MemberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.NonPublic, null, instance, arguments);
        }

        /// <summary>
        /// Resolves the method on the instance's own runtime type and picks the overload that fits
        /// the argument array. The method's return value is passed back, and a missing name or
        /// signature raises an exception.
        /// </summary>
        public static object invokeMethod(object instance, string MemberName, object[] arguments)
        {
            return instance.GetType().InvokeMember(MemberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy, null, instance, arguments);
        }

        /// <summary>
        /// Writes value into the named field, public or not. The value must be assignable to the
        /// field's type.
        /// </summary>
        public static object setMember(object instance, string MemberName, object value)
        {
            return instance.GetType().InvokeMember(MemberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy, null, instance, new object[] { value });
        }

        public static object setBaseMember(object instance, string MemberName, object value)
        {
            return instance.GetType().BaseType.InvokeMember(MemberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetField | BindingFlags.NonPublic, null, instance, new object[] { value });
        }

        /// <summary>
        /// Sets a property through its setter, so any logic in that setter runs.
        /// </summary>
        public static object setProperty(object instance, string PropertyName, object value)
        {
            return instance.GetType().InvokeMember(PropertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty | BindingFlags.NonPublic, null, instance, new object[] { value });
        }

        public static object setBaseProperty(object instance, string MemberName, object value)
        {
            return instance.GetType().BaseType.InvokeMember(MemberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty | BindingFlags.NonPublic, null, instance, new object[] { value });
        }
    }
}
