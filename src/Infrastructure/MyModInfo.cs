using System.Linq;
using UnityEngine;

namespace Infrastructure
{
	/// <summary>
	/// One mod: its folder and what its ModConfig.json says (title, desc, uid, visibility,
	/// creator, tags).
	/// </summary>
	public class MyModInfo : IIdentifiable
	{
		/// <summary>
		/// In the order of the edit window's visibility options.
		/// </summary>
		public enum Visibility
		{
			Private,
			FriendsOnly,
			Public
		}

		public string modFolder;
		public string title;
		public string description;
		public ulong uid;
		public Visibility visibility;
		public string creatorName;
		public string[] tags;
		public Sprite image;

		public string Key => modFolder;

		public MyModInfo(string modFolder, ConfigEntity config)
		{
			this.modFolder = modFolder;
			title = config.GetValueOrDefault("title", System.IO.Path.GetFileName(modFolder));
			description = config.GetValueOrDefault("desc", "");
			uid = config.GetValueOrDefault<ulong>("uid", 0);
			visibility = config.GetValueOrDefault("visibility", Visibility.Private);
			creatorName = config.GetValueOrDefault("creator", "");
			tags = config.ParseSet("tags").ToArray();
		}

		public bool IsModEnabled()
		{
			return ModUtils.IsModEnabled(this);
		}
	}
}
