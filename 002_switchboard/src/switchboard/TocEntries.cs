/*
 * An observable list of table-of-contents entries that the help view model fills and binds.
 */
using System.Windows;
using System.Collections.ObjectModel;

namespace switchboard
{
	public class TocEntries : ObservableCollection<TocEntry>
	{
		public TocEntries()
		{
		}
	}
}
