using System;
using System.Collections.Generic;
using System.Linq;

namespace Infrastructure
{
	/// <summary>
	/// Makes every type of every TypeBase class from the config ("&lt;TypeConfigKey&gt;.entity" of
	/// the game config), with ids from the TypeIdsManager, then loads them all; a type refers to
	/// others by key, and those load first when asked for while loading. While a manager loads, the
	/// static lookups use it.
	/// </summary>
	public class TypesManager
	{
		private static TypesManager instance;
		private static TypesManager loading;

		private readonly TypeIdsManager typeIdsManager;
		private readonly Dictionary<Type, List<TypeBase>> entitiesPerClass = new Dictionary<Type, List<TypeBase>>();
		private readonly Dictionary<string, Type> classPerConfigKey = new Dictionary<string, Type>();
		private readonly Dictionary<int, TypeBase> entitiesById = new Dictionary<int, TypeBase>();
		private readonly Dictionary<Type, Dictionary<string, TypeBase>> entitiesByKey = new Dictionary<Type, Dictionary<string, TypeBase>>();
		private readonly Dictionary<Type, object> allOfClass = new Dictionary<Type, object>();

		public static TypesManager Instance => loading ?? instance;

		public static void SetInstance(TypesManager typesManager)
		{
			instance = typesManager;
		}

		public TypesManager(TypeIdsManager typeIdsManager)
		{
			this.typeIdsManager = typeIdsManager;
			var config = GameSpecificConnector.Config ?? throw new InvalidOperationException("TypesManager needs the game config, registered in GameSpecificConnector");
			var classes = AppDomain.CurrentDomain.GetAssemblies().Where(x => !x.IsDynamic).SelectMany(TypeBase.GetLoadableTypes)
				.Where(x => typeof(TypeBase).IsAssignableFrom(x) && !x.IsAbstract && x.GetConstructor(Type.EmptyTypes) != null);
			foreach (var typeClass in classes)
			{
				var configKey = ((TypeBase)Activator.CreateInstance(typeClass)).ConfigKey;
				classPerConfigKey[configKey] = typeClass;
				var entities = entitiesPerClass[typeClass] = new List<TypeBase>();
				foreach (var entityConfig in config.GetChild(configKey + ".entity", false)?.GetChildEntities() ?? Enumerable.Empty<ConfigEntity>())
				{
					var entity = (TypeBase)Activator.CreateInstance(typeClass);
					entity.Initialize(entityConfig.Key, typeIdsManager.GetId(configKey, entityConfig.Key), entityConfig);
					entities.Add(entity);
					entitiesById[entity.Id] = entity;
				}
			}
			var previous = loading;
			loading = this;
			try
			{
				foreach (var entity in entitiesById.Values.ToArray())
				{
					entity.EnsureLoaded();
				}
			}
			finally
			{
				loading = previous;
			}
		}

		/// <summary>
		/// Throws for an unknown key.
		/// </summary>
		public T GetByKey<T>(string key) where T : TypeBase
		{
			return (T)Find(typeof(T), key) ?? throw new KeyNotFoundException($"No {typeof(T).Name} with key '{key}'");
		}

		/// <summary>
		/// Throws for an unknown id.
		/// </summary>
		public T GetById<T>(int id) where T : TypeBase
		{
			return Find<T>(id) ?? throw new KeyNotFoundException($"No {typeof(T).Name} with id {id}");
		}

		public bool HasEntity<T>(string key) where T : TypeBase
		{
			return Find(typeof(T), key) != null;
		}

		public bool HasEntityId<T>(int id) where T : TypeBase
		{
			return Find<T>(id) != null;
		}

		/// <summary>
		/// The key that the id was given to, also when the type is no longer in the config.
		/// </summary>
		public string GetKeyFromId<T>(int id) where T : TypeBase
		{
			return typeIdsManager.GetKey<T>(id);
		}

		/// <summary>
		/// The types of class T and its subclasses, in config order.
		/// </summary>
		public IEnumerable<T> GetAllEntities<T>() where T : TypeBase
		{
			lock (allOfClass)
			{
				if (!allOfClass.TryGetValue(typeof(T), out var all))
				{
					all = allOfClass[typeof(T)] = entitiesPerClass.Where(x => typeof(T).IsAssignableFrom(x.Key)).SelectMany(x => x.Value).Cast<T>().ToList();
				}
				return (List<T>)all;
			}
		}

		/// <summary>
		/// Null for a null or unknown key.
		/// </summary>
		public static T GetByKeyWithNull<T>(string key) where T : TypeBase
		{
			return (T)Instance?.Find(typeof(T), key);
		}

		public static T GetByIdWithNull<T>(int id) where T : TypeBase
		{
			return Instance?.Find<T>(id);
		}

		/// <summary>
		/// The type with the key in the class whose config key is classKey (e.g. "research").
		/// </summary>
		public static T GetByClassAndKey<T>(string classKey, string key) where T : TypeBase
		{
			var manager = Instance;
			if (!manager.classPerConfigKey.TryGetValue(classKey, out var typeClass))
			{
				throw new KeyNotFoundException($"No type class with config key '{classKey}'");
			}
			return (T)manager.Find(typeClass, key) ?? throw new KeyNotFoundException($"No {typeClass.Name} with key '{key}'");
		}

		private TypeBase Find(Type type, string key)
		{
			if (key == null)
			{
				return null;
			}
			Dictionary<string, TypeBase> byKey;
			// The lookups are filled on first use and may be asked from map generation threads.
			lock (entitiesByKey)
			{
				if (!entitiesByKey.TryGetValue(type, out byKey))
				{
					byKey = entitiesByKey[type] = new Dictionary<string, TypeBase>();
					foreach (var entity in entitiesPerClass.Where(x => type.IsAssignableFrom(x.Key)).SelectMany(x => x.Value))
					{
						byKey.TryAdd(entity.Key, entity);
					}
				}
			}
			return byKey.TryGetValue(key, out var found) ? found.EnsureLoaded() : null;
		}

		private T Find<T>(int id) where T : TypeBase
		{
			return entitiesById.TryGetValue(id, out var found) ? found.EnsureLoaded() as T : null;
		}
	}
}
