/*
 * Backs an inline help pane: a view model exposes table-of-contents entries, the selected entry,
 * the shown flow document and a pane height to WPF bindings. Setting the pane Visible reads
 * manual-toc.xml while no document is shown and the list is empty, then selects the first entry.
 * LoadFlowDocument replaces the shown document. SearchHistory is a separate last-in, first-out
 * store of search start strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using pelvovo.util;
using System.Xml;




namespace switchboard
{
	internal class SearchFrame
	{
		internal string start;
		public SearchFrame(string start)
		{
            this.start = start;
        }
	}

	internal class SearchHistory
	{
		private Stack<SearchFrame> stack = new Stack<SearchFrame>();

		public SearchHistory()
		{
		}

		internal void Clear()
		{
			stack.Clear();
		}

		internal void Push(string start)
		{
			stack.Push(new SearchFrame(start));
		}

		/// <summary>
		/// Returns the most recently pushed start string, or null when the stack is empty; a pushed
		/// null string also comes back as null.
		/// </summary>
		internal string Pop()
		{
			if (HasFrame()) {
				SearchFrame frame = stack.Pop();
				if (frame == null) {
					return null;
				}
				return frame.start;
			}
			return null;
		}

		internal bool HasFrame()
		{
			if (stack.Count > 0) {
				return true;
			}
			return false;
		}
	}



	internal class CommonHelpViewModel : DependencyObject, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// A dependency property, so bindings observe changes to the selected entry without
		/// PropertyChanged.
		/// </summary>
		public static readonly DependencyProperty SelectedTocItemProperty = DependencyProperty.Register("SelectedTocItem", typeof(object), typeof(CommonHelpViewModel), new UIPropertyMetadata());

		public CommonHelpViewModel()
		{
			VisibilityHelp = Visibility.Collapsed;
			TocEntries = new TocEntries();
		}

		#region controls: these elements are bound to controls

		private TocEntries tocEntries;
		public TocEntries TocEntries {
			get {
				return tocEntries;
			}
			set {
				tocEntries = value;
				NotifyPropertyChanged("TocEntries");
			}
		}

		public object SelectedTocItem {
			get {
				return GetValue(SelectedTocItemProperty);
			}
			set {
				SetValue(SelectedTocItemProperty, value);
			}
		}

		private Visibility visibilityHelp;
		/// <summary>
		/// Notifies on every set, even with an unchanged value. Each switch to Visible reselects
		/// the first entry, after first trying to load the table of contents if no document is
		/// shown yet.
		/// </summary>
		public Visibility VisibilityHelp {
			get {
				return visibilityHelp;
			}
			set {
				visibilityHelp = value;
				NotifyPropertyChanged("VisibilityHelp");
				if (value == Visibility.Visible) {
					if (flowHelp == null) {
						LoadFlowDocuments();
					}
					if (tocEntries != null && tocEntries.Count > 0) {
						SelectedTocItem = tocEntries[0];
					}
				}
			}
		}

		private FlowDocument flowHelp;
		public FlowDocument FlowHelp {
			get {
				return flowHelp;
			}
			set {
				flowHelp = value;
				NotifyPropertyChanged("FlowHelp");
			}
		}
		#endregion

		#region interfaces

		protected void NotifyPropertyChanged(string info)
		{
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}
		#endregion

		#region bindings


		/// <summary>
		/// With no default given in the metadata, the height starts at 0.0 until a value is set.
		/// </summary>
		public static readonly DependencyProperty FlowHeightProperty = DependencyProperty.Register("FlowHeight", typeof(double), typeof(CommonHelpViewModel), new UIPropertyMetadata());
		public double FlowHeight {
			get {
				return (double)GetValue(FlowHeightProperty);
			}
			set {
				// Values below 50 are ignored and the previous height is kept.
				if (value >= 50) {
					SetValue(FlowHeightProperty, value);
				}
			}
		}
		#endregion



		/// <summary>
		/// Reads the table of contents only while the list is empty. A tocentry is added only after
		/// both its "name" and "file" attributes have been seen, with names compared
		/// case-sensitively, so nodes missing either are skipped.
		/// </summary>
		private void LoadFlowDocuments()
		{
			if (TocEntries.Count <= 0) {
				XmlDocument manualToc = UtilFileIO.ReadInlineHelpXml("manual-toc.xml");
				XmlNodeList tocEntryNodes = manualToc.SelectNodes("//toc/tocentry");

				foreach (XmlNode node in tocEntryNodes) {
					string title = null;
					string file = null;
					foreach (XmlAttribute attribute in node.Attributes) {
						if (String.Compare(attribute.Name, "name") == 0) {
							title = attribute.Value;
						} else if (String.Compare(attribute.Name, "file") == 0) {
							file = attribute.Value;
						}
						if ((title != null) && (file != null)) {
							tocEntries.Add(new TocEntry(title, file));
						}
					}
				}
			}
		}

		internal void LoadFlowDocument(string file)
		{
			// Setting FlowHelp raises its change notification, so the bound viewer shows the newly
			// read document.
			FlowHelp = UtilFileIO.ReadInlineHelpFlowDocument(file, true);
		}
	}
}
