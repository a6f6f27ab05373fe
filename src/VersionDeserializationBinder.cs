using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace RalsaNo
{
	/// <summary>
	/// Lets saves written by another build load: assembly versions are ignored, and a type whose
	/// assembly is not found is looked up in the game's assembly and then in every loaded one.
	/// </summary>
	public class VersionDeserializationBinder : SerializationBinder
	{
		private static readonly Assembly gameAssembly = typeof(VersionDeserializationBinder).Assembly;

		public override Type BindToType(string assemblyName, string typeName)
		{
			// Generic arguments carry their own assembly names; the resolvers handle those too.
			return Type.GetType(typeName + ", " + assemblyName, ResolveAssembly, ResolveType, false);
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
