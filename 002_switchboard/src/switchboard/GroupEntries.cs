/*
 * Holds group rows built from an IGroup array, sorted by name, with each entry's index and
 * even/odd shading kept in step with its position after sorting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using pelvovo.pbx;

namespace switchboard
{
	public class GroupEntries : ObservableCollection<GroupEntry>
	{

		/// <summary>
		/// Passes a running counter starting at 1 in array order; Sort then overwrites each index
		/// with its 0-based position.
		/// </summary>
		public GroupEntries(IGroup[] groups)
		{

			int n = 1;
			foreach (IGroup group in groups) {
				Add(new GroupEntry(n++, group.name, group.active, group.memberCount));
			}

			Sort();

		}

		#region methods: single

		/// <summary>
		/// Returns the first entry whose name matches exactly (culture-sensitive, case-sensitive),
		/// or null.
		/// </summary>
		internal GroupEntry SearchByName(string groupName)
		{
			foreach (GroupEntry entry in this) {
				if (String.Compare(entry.Name, groupName) == 0) {
					return entry;
				}
			}
			return null;
		}

		#endregion



		#region methods: all

		internal void Sort()
		{
			Sort(Comparer<string>.Default);
		}

		/// <summary>
		/// An in-place insertion sort that shifts an entry only while its predecessor compares as
		/// exactly 1, so equal names keep their order. For example, B, A, C becomes A, B, C with
		/// indexes 0, 1, 2. EvenOdd then receives 1-based positions.
		/// </summary>
		private void Sort(IComparer<string> comparer)
		{
			for (int pos = 1; pos < Count; pos++) {
				GroupEntry currentEntry = this[pos];
				int i = pos;
				for (; i > 0 && comparer.Compare(this[i - 1].Name, currentEntry.Name) == 1; i--) {
					this[i] = this[i - 1];
					this[i].index = i;
				}
				this[i] = currentEntry;
				this[i].index = i;
			}

			for (int j = 0; j < Count; j++) {
				this[j].EvenOdd(j + 1);
			}

		}
		#endregion

	}



}
