// Stand-in for the Unity engine (not Unity): only the members that src/ calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message)
		{
		}
	}

	public static class AndroidJNI
	{
		public static int AttachCurrentThread()
		{
			return 0;
		}
	}

	// No Java here: a stand-in of a Java object subclasses this and answers calls in Invoke.
	public class AndroidJavaObject : IDisposable
	{
		// No Java reference to release here.
		public void Dispose()
		{
		}

		public virtual object Invoke(string methodName, object[] args)
		{
			throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
		}

		public void Call(string methodName, params object[] args)
		{
			Invoke(methodName, args);
		}

		internal static T Convert<T>(object value)
		{
			if (value == null)
			{
				return default(T);
			}
			if (value is T)
			{
				return (T)value;
			}
			return (T)System.Convert.ChangeType(value, typeof(T));
		}
	}

	// A Java class: AndroidJavaClass.Register(className, statics) makes the class exist, and
	// its static calls go to statics.Invoke. An unregistered class throws
	// AndroidJavaException("java.lang.ClassNotFoundException: " + className).
	public class AndroidJavaClass : AndroidJavaObject
	{
		static readonly Dictionary<string, AndroidJavaObject> classes = new Dictionary<string, AndroidJavaObject>();

		readonly AndroidJavaObject statics;

		public static void Register(string className, AndroidJavaObject statics)
		{
			classes[className] = statics;
		}

		public AndroidJavaClass(string className)
		{
			if (!classes.TryGetValue(className, out statics))
			{
				throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
			}
		}

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			return Convert<ReturnType>(statics.Invoke(methodName, args));
		}
	}
}
