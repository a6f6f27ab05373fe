using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace RalsaNo
{
	/// <summary>
	/// Lets saves written by another build load: assembly versions are ignored, and a type whose
	/// assembly is not found is looked up in the game's assembly and then in every loaded one.
	/// Only the game's own types, primitives, enums and the plain collections that hold them are
	/// bound; any other type stops the load.
	/// </summary>
	public class VersionDeserializationBinder : SerializationBinder
	{
		private static readonly Assembly gameAssembly = typeof(VersionDeserializationBinder).Assembly;
		private static readonly HashSet<Type> allowedSystemTypes = new HashSet<Type>
		{
			typeof(object), typeof(string), typeof(decimal), typeof(DateTime), typeof(TimeSpan), typeof(Nullable<>),
			typeof(List<>), typeof(Dictionary<,>), typeof(HashSet<>), typeof(Queue<>), typeof(Stack<>), typeof(KeyValuePair<,>),
			EqualityComparer<int>.Default.GetType().GetGenericTypeDefinition(),
			EqualityComparer<object>.Default.GetType().GetGenericTypeDefinition(),
			EqualityComparer<DayOfWeek>.Default.GetType().GetGenericTypeDefinition(),
		};

		public override Type BindToType(string assemblyName, string typeName)
		{
			// Generic arguments carry their own assembly names; the resolvers handle those too.
			var type = Type.GetType(typeName + ", " + assemblyName, ResolveAssembly, ResolveType, false);
			if (type == null || !IsAllowed(type))
			{
				throw new SerializationException("Type not allowed in saved data: " + typeName + ", " + assemblyName);
			}
			return type;
		}

		private static bool IsAllowed(Type type)
		{
			if (type.IsArray)
			{
				return IsAllowed(type.GetElementType());
			}
			if (type.IsGenericType && !type.IsGenericTypeDefinition)
			{
				return IsAllowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsAllowed);
			}
			return type.Assembly == gameAssembly || type.IsPrimitive || type.IsEnum || allowedSystemTypes.Contains(type);
		}

		private static Assembly ResolveAssembly(AssemblyName name)
		{
			try
			{
				return Assembly.Load(new AssemblyName(name.Name));
			}
			catch (Exception)
			{
				return gameAssembly;
			}
		}

		private static Type ResolveType(Assembly assembly, string name, bool ignoreCase)
		{
			return assembly?.GetType(name, false, ignoreCase) ?? gameAssembly.GetType(name, false, ignoreCase)
				?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false, ignoreCase)).FirstOrDefault(t => t != null);
		}
	}
}
