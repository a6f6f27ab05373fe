using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Infrastructure
{
	/// <summary>
	/// A type read from config ("&lt;TypeConfigKey&gt;.entity.&lt;key&gt;"), made and loaded by the
	/// TypesManager. Its "typecomponents" become TypeComponents; its "instancecomponents" are the
	/// components each entity of the type starts with. A component config names its class in
	/// "class" (its key when left out).
	/// </summary>
	public abstract class TypeBase : IIdentifiable, IHasTags, ITextSlabContent
	{
		private static readonly Dictionary<string, Type> componentClasses = new Dictionary<string, Type>();

		protected ConfigEntity configEntity;
		protected string _fullDesc;
		private int loadState;

		/// <summary>
		/// Config of each instance component by component class, then by component key; the value is
		/// the class's nested ComponentConfigData, or null when it has none.
		/// </summary>
		public Dictionary<Type, Dictionary<string, ComponentConfigDataBase>> componentsConfigs = new Dictionary<Type, Dictionary<string, ComponentConfigDataBase>>();

		public string Key { get; private set; }
		public int Id { get; private set; }
		public ConfigEntity Config => configEntity;
		public string Name { get; protected set; }
		public string Description { get; protected set; }
		public HashSet<string> Tags { get; protected set; }
		public TypeEntity TypeComponents { get; private set; }
		/// <summary>
		/// Set by "no-analytics": the type sends no analytics events.
		/// </summary>
		public bool NoAnaltics { get; protected set; }

		/// <summary>
		/// Built on first read (or set while loading) and kept.
		/// </summary>
		public string FullDescription => _fullDesc ?? (_fullDesc = GenerateFullDescription());
		public string Hover => GenerateHoverText();
		public virtual string TextSlabHover => Hover;
		public virtual string TextSlabText => Name;

		/// <summary>
		/// The config key of the class, e.g. "items".
		/// </summary>
		protected abstract string TypeConfigKey { get; }

		internal string ConfigKey => TypeConfigKey;

		internal void Initialize(string key, int id, ConfigEntity config)
		{
			Key = key;
			Id = id;
			configEntity = config;
			Name = key;
			Tags = new HashSet<string>();
			TypeComponents = new TypeEntity(this);
		}

		/// <summary>
		/// Loads the type unless it is loaded or loading, so a type can load the types it refers to
		/// first; a failure is logged and leaves the type as far as it got.
		/// </summary>
		internal TypeBase EnsureLoaded()
		{
			if (loadState == 0)
			{
				loadState = 1;
				try
				{
					LoadFromConfig();
				}
				catch (Exception e)
				{
					Utils.LogException(new LoggedException("Loading type {0} failed: {1}", configEntity.ConfigPath, e));
				}
				loadState = 2;
			}
			return this;
		}

		/// <summary>
		/// Texts come from "&lt;name&gt;.name" and ".desc", where name is the config's "name" or
		/// "&lt;TypeConfigKey&gt;.&lt;key&gt;"; Name stays the key when there is no text.
		/// </summary>
		public virtual void LoadFromConfig()
		{
			var textKey = configEntity.GetValueOrDefault("name", TypeConfigKey + "." + Key);
			Name = TextUtils.HasName(textKey) ? TextUtils.GetName(textKey) : Key;
			Description = TextUtils.HasDesc(textKey) ? TextUtils.GetDesc(textKey) : "";
			Tags = configEntity.ParseSet("tags");
			NoAnaltics = configEntity.GetValueOrDefault("no-analytics", false);
			foreach (var componentConfig in GetComponentConfigs("typecomponents"))
			{
				TypeComponents.AddComponent(new TypeComponentState(componentConfig));
			}
			foreach (var componentConfig in GetComponentConfigs("instancecomponents"))
			{
				var componentClass = FindComponentClass(componentConfig);
				if (!componentsConfigs.TryGetValue(componentClass, out var configs))
				{
					componentsConfigs[componentClass] = configs = new Dictionary<string, ComponentConfigDataBase>();
				}
				var dataClass = GetNestedClass(componentClass, "ComponentConfigData");
				configs[componentConfig.Key] = dataClass != null && typeof(ComponentConfigDataBase).IsAssignableFrom(dataClass) ? (ComponentConfigDataBase)Activator.CreateInstance(dataClass, componentConfig) : null;
			}
		}

		public bool HasTag(string tag)
		{
			return Tags != null && Tags.Contains(tag);
		}

		public bool HasAnyTag(IEnumerable<string> tags)
		{
			return Tags != null && Tags.Overlaps(tags);
		}

		public static implicit operator string(TypeBase type)
		{
			return type?.Key;
		}

		public virtual string GetDescriptionText()
		{
			return Description;
		}

		public virtual string GenerateFullDescription()
		{
			var builder = new MyStringBuilder();
			builder.AddText(GetDescriptionText());
			builder.AddTextNextParagraph(GetAllComponentsDescriptions());
			return builder.ToString();
		}

		public virtual string GenerateHoverText(string extras = null)
		{
			var builder = new MyStringBuilder();
			builder.AddText(FullDescription);
			if (!string.IsNullOrEmpty(extras))
			{
				builder.AddTextNextParagraph(extras);
			}
			return builder.ToString();
		}

		/// <summary>
		/// The descriptions of the type components and the instance component configs.
		/// </summary>
		public string GetAllComponentsDescriptions()
		{
			var builder = new MyStringBuilder();
			var texts = TypeComponents.GetComponentsOfType<TypeComponent>().Select(x => x.DescriptionText)
				.Concat(componentsConfigs.Values.SelectMany(x => x.Values).Select(x => x?.GetDescriptionText()));
			foreach (var text in texts.Where(x => !string.IsNullOrEmpty(x)))
			{
				builder.AddTextNextParagraph(text);
			}
			return builder.ToString();
		}

		public List<DisplayBuilderWidgetData> GetAllComponentsDisplayBuilderData()
		{
			var data = new List<DisplayBuilderWidgetData>();
			foreach (var component in TypeComponents.GetComponentsOfType<TypeComponent>())
			{
				var componentData = component.GetDisplayBuilderData();
				if (componentData != null)
				{
					data.AddRange(componentData);
				}
			}
			foreach (var config in componentsConfigs.Values.SelectMany(x => x.Values))
			{
				config?.AddDisplayBuilderData(data);
			}
			return data;
		}

		/// <summary>
		/// The config data of the first instance component of class T (or a subclass); null when none.
		/// </summary>
		public ComponentConfigDataBase GetComponentConfigOfType<T>()
		{
			return GetComponentConfigsOfType<T>()?.Values.FirstOrDefault();
		}

		/// <summary>
		/// The config data of the instance components of class T (or a subclass) by key; null when none.
		/// </summary>
		public Dictionary<string, ComponentConfigDataBase> GetComponentConfigsOfType<T>()
		{
			Dictionary<string, ComponentConfigDataBase> result = null;
			foreach (var pair in componentsConfigs.Where(x => typeof(T).IsAssignableFrom(x.Key)))
			{
				result = result ?? new Dictionary<string, ComponentConfigDataBase>();
				foreach (var config in pair.Value)
				{
					result[config.Key] = config.Value;
				}
			}
			return result;
		}

		/// <summary>
		/// New states of the type's instance components, for a new entity.
		/// </summary>
		public List<GameComponentState> GetInstanceComponentStates()
		{
			return GetComponentConfigs("instancecomponents").Select(CreateComponentStateFromConfig).Where(x => x != null).ToList();
		}

		/// <summary>
		/// The state of the component the config describes: the state class is the one its
		/// constructor takes, made from InstanceComponentData. Null for a null config.
		/// </summary>
		public static GameComponentState CreateComponentStateFromConfig(ConfigEntity config)
		{
			if (config == null)
			{
				return null;
			}
			var componentClass = FindComponentClass(config);
			var stateClass = componentClass.GetConstructors().Select(x => x.GetParameters().FirstOrDefault()?.ParameterType)
				.FirstOrDefault(x => x != null && typeof(GameComponentState).IsAssignableFrom(x));
			if (stateClass == null)
			{
				throw new LoggedException("Component class {0} has no constructor taking its state ({1})", componentClass.Name, config.ConfigPath);
			}
			return (GameComponentState)Activator.CreateInstance(stateClass, new InstanceComponentData { configPath = config.ConfigPath, key = config.Key });
		}

		private IEnumerable<ConfigEntity> GetComponentConfigs(string childKey)
		{
			return configEntity.GetChild(childKey, false)?.GetChildEntities() ?? Enumerable.Empty<ConfigEntity>();
		}

		private static Type GetNestedClass(Type type, string name)
		{
			for (; type != null; type = type.BaseType)
			{
				var nested = type.GetNestedType(name, BindingFlags.Public | BindingFlags.NonPublic);
				if (nested != null)
				{
					return nested;
				}
			}
			return null;
		}

		/// <summary>
		/// The component class named by the config's "class" (short or full name), or by its key.
		/// </summary>
		internal static Type FindComponentClass(ConfigEntity config)
		{
			var name = config.GetValueOrDefault("class", config.Key);
			lock (componentClasses)
			{
				if (componentClasses.Count == 0)
				{
					foreach (var type in AppDomain.CurrentDomain.GetAssemblies().Where(x => !x.IsDynamic).SelectMany(GetLoadableTypes).Where(x => typeof(GameComponent).IsAssignableFrom(x)))
					{
						componentClasses.TryAdd(type.Name, type);
						componentClasses.TryAdd(type.FullName, type);
					}
				}
				if (!componentClasses.TryGetValue(name, out var found))
				{
					throw new LoggedException("No component class {0} for {1}", name, config.ConfigPath);
				}
				return found;
			}
		}

		internal static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(x => x != null);
			}
		}
	}
}
