using System;
using System.Collections.Generic;

namespace pelvovo.pbx
{
	/// <summary>
	/// Klasse, die eine LDAP-Gruppe abbildet
	/// </summary>
	class SideProxyGroup : IGroup
	{
		private SideProxyGroupDB parent;

		public string p_name;
		public string name
		{
			get { return p_name; }
			set { p_name = value; }
		}

		public bool p_active;
		public bool active
		{
			get { return p_active; }
			set { p_active = value; }
		}

		public int memberCount
		{
			get { return GetCount(); }
		}

		private System.Collections.SortedList usersByGuid = new System.Collections.SortedList();
		private System.Collections.SortedList usersByCN = new System.Collections.SortedList();
		private System.Collections.SortedList usersByH323 = new System.Collections.SortedList();

		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="name">Der volle Name der LDAP-Gruppe</param>
		public SideProxyGroup(SideProxyGroupDB parent, string name)
		{
			this.parent = parent;
			this.name = name;
			active = false;
		}
		
		/// <summary>
		/// Returns the number of users left in the group, and the caller deletes the group when
		/// this is 0. An unknown user who is inactive is ignored, so a group created just for that
		/// user comes back empty.
		/// </summary>
		internal int HandlerUserInfo(SideProxyUser sUser, bool active, string oldCN, string oldH323)
		{
			// Test, ob der User bereits in der Gruppe enthalten ist
			if (null == usersByGuid[sUser.guid])
			{
				// den User der Gruppe hinzufügen
				if (active)
				{
					usersByGuid.Add(sUser.guid, sUser);

					// The name and h323 indices keep only the first user for each key, so they can
					// hold fewer entries than usersByGuid. A second user with the same name stays
					// a member but cannot be found by name.
					if ((null != sUser.name) && !this.usersByCN.Contains(sUser.name))
					{
						this.usersByCN.Add(sUser.name, sUser);
					}
					if ((null != sUser.h323) && !this.usersByH323.Contains(sUser.h323))
					{
						this.usersByH323.Add(sUser.h323, sUser);
					}
				}
				// sonst einfach nichts tun
			}
			else
			{
				// den User aus der Gruppe entfernen
				if (!active)
				{
					RemoveUser(sUser);
				}
				else
				{
					// SortedList keys cannot be changed in place, so the entry is found by value,
					// removed and added again under the new key. This only happens when the
					// database reports that the value changed.
					if (!String.IsNullOrEmpty(oldCN))
					{
						// den User aus der Gruppe entfernen...
						int n = this.usersByCN.IndexOfValue(sUser);
						if (n >= 0)
							this.usersByCN.RemoveAt(n);
						// ... und wieder mit neuem Namen einsortieren
						if ((null != sUser.name) && !this.usersByCN.Contains(sUser.name))
							this.usersByCN.Add(sUser.name, sUser);
					}
					if (!String.IsNullOrEmpty(oldH323))
					{
						// den User aus der Gruppe entfernen...
						int n = this.usersByH323.IndexOfValue(sUser);
						if (n >= 0)
							this.usersByH323.RemoveAt(n);
						// ... und wieder mit neuem H323 einsortieren
						if ((null != sUser.h323) && !this.usersByH323.Contains(sUser.h323))
							this.usersByH323.Add(sUser.h323, sUser);
					}
				}
			}

			return usersByGuid.Count;
		}

		internal void RemoveUser(SideProxyUser sUser)
		{
			// SortedList.Remove does nothing when the key is absent.
			this.usersByGuid.Remove(sUser.guid);
			if (this.usersByCN.ContainsValue(sUser))
			{
				int n = this.usersByCN.IndexOfValue(sUser);
				this.usersByCN.RemoveAt(n);
			}
			if (this.usersByH323.ContainsValue(sUser))
			{
				int n = this.usersByH323.IndexOfValue(sUser);
				this.usersByH323.RemoveAt(n);
			}
		}

		/// <summary>
		/// Funktion zum Herausnehmen aller in der Gruppe befindlichen User
		/// </summary>
		/// <returns>Ein Array von IUser-Objekten</returns>
		internal IUser[] GetGroupMembers()
		{
			// An empty group gives null, not an empty array.
			if ((null == this.usersByGuid) || (0 >= this.usersByGuid.Count))
				return null;

			IUser[] result = new IUser[this.usersByGuid.Count];
			int n = 0;
			System.Collections.IEnumerator ie = this.usersByGuid.GetEnumerator();
			while (ie.MoveNext())
			{
				SideProxyUser user = ((System.Collections.DictionaryEntry)ie.Current).Value as SideProxyUser;
				result[n++] = user;
			}

			return result;
		}

		/// <summary>
		/// Funktion zum Herausnehmen der in der Gruppe befindlichen 
		/// User, deren Anzeigename mit den Buchstaben beginnt,
		/// die mit cn angegeben sind
		/// </summary>
		/// <param name="cn">Die Buchstaben, mit denen der Anzeigename beginnen soll</param>
		/// <param name="count">Die maximale Anzahl der heruaszunehmenden Elemente</param>
		/// <returns>Ein Array von IUser-Objekten</returns>
		internal IUser[] FindMembersByCN(string cn, int count)
		{
			// Any exception, including one from a negative count, ends in null. A count of 0 gives
			// an empty array when a start entry is found, and null otherwise.
			try
			{
				if ((null == this.usersByCN) || (0 >= this.usersByCN.Count))
					return null;

				int bufferIndex = 0;
				bool found = false;

				IUser[] resultBuffer = new IUser[count];
				System.Collections.IEnumerator ie = this.usersByCN.GetEnumerator();

				// This places the enumerator on the first user whose name is not less than cn,
				// ignoring case. After that, entries are taken in order up to count and are not
				// checked against cn again. For example, with Anna, Bernd and Carl, cn "b" and
				// count 2, the result is Bernd and Carl.
				if (cn == null)
				{
					found = ie.MoveNext();
				}
				else
				{
					while (ie.MoveNext())
					{
						System.Collections.DictionaryEntry entry = (System.Collections.DictionaryEntry)ie.Current;
						SideProxyUser user = entry.Value as SideProxyUser;

						int n = String.Compare(cn, user.name, true);
						if (n <= 0)
						{
							found = true;
							break;
						}
					}
				}
				if (!found)
					return null;

				// The loop stops on a failed MoveNext before Current is read past the end.
				while ((ie.Current != null) && (bufferIndex < count))
				{
					SideProxyUser user = ((System.Collections.DictionaryEntry)ie.Current).Value as SideProxyUser;
					resultBuffer[bufferIndex++] = user;
					if (!ie.MoveNext())
						break;
				}

				if (bufferIndex < count)
				{
					// Array muss tatsächliche Größe bekommen
					IUser[] result = new IUser[bufferIndex];
					Array.Copy(resultBuffer, result, result.Length);
					resultBuffer = result;
				}

				return resultBuffer;
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Funktion zum Herausnehmen der in der Gruppe befindlichen 
		/// User, deren H323-Name mit den Buchstaben beginnt,
		/// die mit h323 angegeben sind
		/// </summary>
		/// <param name="h323">Die Buchstaben, mit denen der H323-Name beginnen soll</param>
		/// <param name="count">Die maximale Anzahl der heruaszunehmenden Elemente</param>
		/// <returns>Ein Array von IUser-Objekten</returns>
		internal IUser[] FindMembersByH323(string h323, int count)
		{
			try
			{
				if ((null == this.usersByH323) || (0 >= this.usersByH323.Count))
					return null;

				int bufferIndex = 0;
				bool found = false;

				IUser[] resultBuffer = new IUser[count];
				System.Collections.IEnumerator ie = this.usersByH323.GetEnumerator();
				if (h323 == null)
				{
					found = ie.MoveNext();
				}
				else
				{
					while (ie.MoveNext())
					{
						System.Collections.DictionaryEntry entry = (System.Collections.DictionaryEntry)ie.Current;
						SideProxyUser user = entry.Value as SideProxyUser;

						int n = String.Compare(h323, user.h323, true);
						if (n <= 0)
						{
							found = true;
							break;
						}
					}
				}

				if (!found)
					return null;
			
				while ((ie.Current != null) && (bufferIndex < count))
				{
					SideProxyUser user = ((System.Collections.DictionaryEntry)ie.Current).Value as SideProxyUser;
					resultBuffer[bufferIndex++] = user;
					if (!ie.MoveNext())
						break;
				}

				if (bufferIndex < count)
				{
					// Array muss tatsächliche Größe bekommen
					IUser[] result = new IUser[bufferIndex];
					Array.Copy(resultBuffer, result, result.Length);
					resultBuffer = result;
				}

				return resultBuffer;
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// After this the group has no name and no parent and is no longer usable.
		/// </summary>
		internal void Clear()
		{
			usersByGuid.Clear();
			usersByCN.Clear();
			usersByH323.Clear();
			name = null;
			parent = null;
		}

		internal int GetCount()
		{
			if (usersByGuid == null)
			{
				return 0;
			}
			return usersByGuid.Count;
		}
	}

}
