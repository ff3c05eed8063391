/*
 * Stand-in for Unity's Java bridge: AndroidJavaObject, AndroidJavaClass and AndroidJavaProxy.
 * A Java class name is resolved by its simple name, the part after the last '.', among the
 * Java-side stand-ins in stubs/Java ('$' marks a nested class). Constructors, calls and field reads
 * go by name through reflection; whatever no stand-in has throws an exception naming it.
 */
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        private readonly Type type;
        private readonly object target;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.type = FindClass(className);
            var unwrapped = Unwrap(args);
            var constructor = this.type.GetConstructors().FirstOrDefault(c => Fits(c.GetParameters(), unwrapped))
                ?? throw new MissingMethodException("java.lang.NoSuchMethodError: " + className + ".<init>");
            this.target = constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, Convert(constructor.GetParameters(), unwrapped), null);
        }

        protected AndroidJavaObject(Type type, object target)
        {
            this.type = type;
            this.target = target;
        }

        public void Call(string methodName, params object[] args) { this.Invoke(methodName, args, false); }

        public T Call<T>(string methodName, params object[] args) { return Result<T>(this.Invoke(methodName, args, false)); }

        public void CallStatic(string methodName, params object[] args) { this.Invoke(methodName, args, true); }

        public T CallStatic<T>(string methodName, params object[] args) { return Result<T>(this.Invoke(methodName, args, true)); }

        public T Get<T>(string fieldName) { return Result<T>(this.Field(fieldName, false).GetValue(this.target)); }

        public T GetStatic<T>(string fieldName) { return Result<T>(this.Field(fieldName, true).GetValue(null)); }

        /// <summary>
        /// This does nothing, unlike Unity, where Dispose releases the Java object's reference held
        /// by the bridge.
        /// </summary>
        public void Dispose()
        {
        }

        internal static object Wrap(object value)
        {
            return value == null || value is AndroidJavaObject ? value : new AndroidJavaObject(value.GetType(), value);
        }

        internal static bool Fits(ParameterInfo[] parameters, object[] args)
        {
            return parameters.Length == args.Length && parameters.Select((p, i) => args[i] == null
                ? !p.ParameterType.IsValueType
                : p.ParameterType.IsInstanceOfType(args[i]) || (p.ParameterType.IsPrimitive && args[i] is IConvertible)).All(fits => fits);
        }

        internal static object[] Convert(ParameterInfo[] parameters, object[] args)
        {
            return args.Select((a, i) => a == null || parameters[i].ParameterType.IsInstanceOfType(a)
                ? a : System.Convert.ChangeType(a, parameters[i].ParameterType)).ToArray();
        }

        internal static Type FindClass(string className)
        {
            var names = className.Substring(className.LastIndexOf('.') + 1).Split('$');
            var found = typeof(AndroidJavaObject).Assembly.GetType("Java." + names[0]);
            foreach (var nested in names.Skip(1))
            {
                found = found?.GetNestedType(nested);
            }
            return found ?? throw new TypeLoadException("java.lang.NoClassDefFoundError: " + className);
        }

        private static object[] Unwrap(object[] args)
        {
            return args.Select(a => a is AndroidJavaObject o && !(a is AndroidJavaProxy) ? o.target : a).ToArray();
        }

        private static T Result<T>(object value)
        {
            if (typeof(T) == typeof(AndroidJavaObject[]) && value is Array array)
            {
                return (T)(object)array.Cast<object>().Select(v => (AndroidJavaObject)Wrap(v)).ToArray();
            }
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)Wrap(value);
            }
            if (value == null || value is T)
            {
                return (T)value;
            }
            return (T)System.Convert.ChangeType(value, typeof(T));
        }

        private object Invoke(string methodName, object[] args, bool isStatic)
        {
            var unwrapped = Unwrap(args);
            // A missing method throws MissingMethodException, and exceptions from the called
            // method pass through as their own .NET types. Unity instead raises
            // AndroidJavaException for errors from the Java side.
            var method = this.type.GetMethods(BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance))
                .FirstOrDefault(m => m.Name == methodName && Fits(m.GetParameters(), unwrapped))
                ?? throw new MissingMethodException("java.lang.NoSuchMethodError: " + this.type.Name + "." + methodName);
            return method.Invoke(isStatic ? null : this.target, BindingFlags.DoNotWrapExceptions, null, Convert(method.GetParameters(), unwrapped), null);
        }

        private FieldInfo Field(string fieldName, bool isStatic)
        {
            return this.type.GetField(fieldName, BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance))
                ?? throw new MissingFieldException("java.lang.NoSuchFieldError: " + this.type.Name + "." + fieldName);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(FindClass(className), null)
        {
        }
    }

    public class AndroidJavaProxy : AndroidJavaObject
    {
        public readonly string javaInterface;

        /// <summary>
        /// Unlike Unity, no Java object implementing this interface is made. Here the name appears
        /// only in the error text of Invoke.
        /// </summary>
        public AndroidJavaProxy(string javaInterface) : base(typeof(AndroidJavaProxy), null)
        {
            this.javaInterface = javaInterface;
        }

        /// <summary>
        /// Calls the public method of that name on the proxy's own class, wrapping the arguments
        /// that it takes as AndroidJavaObject.
        /// </summary>
        public virtual AndroidJavaObject Invoke(string methodName, object[] args)
        {
            var method = this.GetType().GetMethods().FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length)
                ?? throw new MissingMethodException("java.lang.NoSuchMethodError: " + this.javaInterface + "." + methodName);
            var parameters = method.GetParameters();
            var wrapped = args.Select((a, i) => parameters[i].ParameterType == typeof(AndroidJavaObject) ? Wrap(a) : a).ToArray();
            return (AndroidJavaObject)Wrap(method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, Convert(parameters, wrapped), null));
        }
    }
}
