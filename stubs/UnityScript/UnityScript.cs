// Stand-in for the UnityScript/Boo runtime helpers the scripts call: not the real library.
using System.Collections;
using System.Globalization;
using System.Reflection;

namespace Boo.Lang.Runtime
{
	public static class RuntimeServices
	{
		public static int NormalizeArrayIndex(System.Array a, int i)
		{
			return i < 0 ? i + a.Length : i;
		}

		// String concatenation as the compiler emitted it; ordinary methods, called by name.
		public static string op_Addition(string a, string b)
		{
			return string.Concat(a, b);
		}

		public static string op_Addition(string a, int b)
		{
			return string.Concat(a, b.ToString());
		}

		public static string op_Addition(int a, string b)
		{
			return string.Concat(a.ToString(), b);
		}

		// Converts value to type: kept as is when it already fits, else through a
		// user-defined conversion operator or IConvertible; otherwise InvalidCastException.
		public static object Coerce(object value, System.Type type)
		{
			if (value == null || type == null || type.IsInstanceOfType(value))
			{
				return value;
			}
			MethodInfo conversion = FindConversion(value.GetType(), value.GetType(), type) ?? FindConversion(type, value.GetType(), type);
			if (conversion != null)
			{
				return conversion.Invoke(null, new object[] { value });
			}
			if (value is System.IConvertible && typeof(System.IConvertible).IsAssignableFrom(type))
			{
				return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			}
			throw new System.InvalidCastException("Cannot coerce " + value.GetType() + " to " + type + ".");
		}

		private static MethodInfo FindConversion(System.Type owner, System.Type from, System.Type to)
		{
			foreach (MethodInfo m in owner.GetMethods(BindingFlags.Public | BindingFlags.Static))
			{
				if ((m.Name == "op_Implicit" || m.Name == "op_Explicit") && to.IsAssignableFrom(m.ReturnType))
				{
					ParameterInfo[] p = m.GetParameters();
					if (p.Length == 1 && p[0].ParameterType.IsAssignableFrom(from))
					{
						return m;
					}
				}
			}
			return null;
		}
	}
}

namespace UnityScript.Lang
{
	public static class Extensions
	{
		public static int get_length(System.Array a)
		{
			return a.Length;
		}
	}

	// Untyped growable list of the UnityScript language.
	public class Array : IEnumerable
	{
		private readonly System.Collections.Generic.List<object> items = new System.Collections.Generic.List<object>();

		public Array()
		{
		}

		public Array(IEnumerable values)
		{
			if (values != null)
			{
				foreach (object v in values)
				{
					items.Add(v);
				}
			}
		}

		public object this[int index]
		{
			get { return items[index]; }
			set { items[index] = value; }
		}

		public int length
		{
			get { return items.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}
}
