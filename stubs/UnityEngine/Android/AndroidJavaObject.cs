// Stand-in for the engine's bridge to Android's Java classes: there is no Java machine here, so
// calls reach nothing and every value read answers its type's default.
namespace UnityEngine
{
	public class AndroidJavaObject
	{
		public AndroidJavaObject(string className, params object[] args)
		{
		}

		public void Call(string methodName, params object[] args)
		{
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return Answer<T>();
		}

		public T Get<T>(string fieldName)
		{
			return Answer<T>();
		}

		public T GetStatic<T>(string fieldName)
		{
			return Answer<T>();
		}

		// An object answer is another object of the bridge, so chained calls go on.
		static T Answer<T>()
		{
			if (typeof(T) == typeof(AndroidJavaObject))
				return (T)(object)new AndroidJavaObject(null);
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
