/*
 * A table-of-contents item pairing a bindable label with the help file name it refers to.
 */
using System.ComponentModel;


namespace switchboard
{
	public class TocEntry : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		internal string file;
		private string label;
		public string Label {
			get {
				return label;
			}
			// Notifies on every set, even when the label is unchanged.
			set {
				label = value;
				NotifyPropertyChanged("Label");
			}
		}



		public TocEntry(string Label, string file)
		{
			this.Label = Label;
			this.file = file;
		}

		protected void NotifyPropertyChanged(string info)
		{
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}
	}
}
