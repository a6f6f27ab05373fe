/*
 * Turns key formats into a list of text keys and resolves them into highlighted messages. With
 * checking on, each format is expanded by probing which suffixed keys exist in the text tables;
 * with it off, the formats are kept as keys unchanged.
 */
using Infrastructure;
using System.Collections.Generic;
using System.Linq;

namespace RalsaNo {
	public class MessageSet {
		public List<string> keys;

		//format can be 'some.key.{0}' which calls keys [some.key.0, some.key.1]
		public MessageSet(string format, bool checkForAdditional) : this(Utils.MakeArray(format), checkForAdditional) {

		}

		/// <summary>
		/// With checking on, the unsuffixed key and the suffixes 0 and 1 are each tried on their
		/// own, then 2 upward until the first missing key, capped at 998; e.g. keys a-hover,
		/// a-hover1 and a-hover2 without a-hover3 give those three.
		/// </summary>
		public MessageSet(IEnumerable<string> formats, bool checkForAdditional) {
			keys = new List<string>();
			if (!checkForAdditional) {
				keys.AddRange(formats);
			} else {
				foreach (var format in formats) {
					CheckAndAddKey(format, "", keys);
					CheckAndAddKey(format, "0", keys);
					CheckAndAddKey(format, "1", keys);
					for (int number = 2; number < 999; number++) {
						if (!CheckAndAddKey(format, number.ToString(), keys)) {
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// One entry per key in key order, null where no text exists.
		/// </summary>
		public string[] GetMessages(params object[] data) {
			return keys.Select(x => {
				var str = TextUtils.GetTextOrDefault(x, null, data);
				if (str == null) {
					return null;
				}
				return TextUtils.FormatHighlight(str);
			}).ToArray();
		}

		protected bool CheckAndAddKey(string keyFormat, string val, List<string> result) {
			var key = string.Format(keyFormat, val);
			if (TextUtils.HasKey(key)) {
				result.Add(key);
				return true;
			}
			return false;
		}
	}
}
