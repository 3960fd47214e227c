using System;
using System.Collections.Generic;

namespace pelvovo.pbx
{
	/// <summary>
	/// Caches the PBX's answers to UserLocalNum: the localized form of a node number for a user.
	/// </summary>
	internal class UserLocalizedNumberList
	{
		private Dictionary<string, string> list = new Dictionary<string, string>();

		private static string Key(int user, string nodeNum, string e164)
		{
			return user + "\n" + nodeNum + "\n" + e164;
		}

		internal void Add(int user, string nodeNum, string e164, string localized)
		{
			list[Key(user, nodeNum, e164)] = localized;
		}

		/// <returns>The cached localized number, null if it is not cached.</returns>
		internal string Lookup(int user, string nodeNum, string e164)
		{
			string localized;
			return list.TryGetValue(Key(user, nodeNum, e164), out localized) ? localized : null;
		}

		internal void Clear()
		{
			list.Clear();
		}
	}
}
