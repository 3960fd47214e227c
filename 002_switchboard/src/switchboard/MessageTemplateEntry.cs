/*
 * Wraps a MessageTemplateConfig for binding. Each setter writes straight into that object and
 * raises PropertyChanged, so edits land in the config at once and GetEntry returns the same,
 * edited instance.
 */
using System.ComponentModel;
using pelvovo.pbx;

namespace switchboard
{
    /// <summary>
    /// A message template as the messages' tab edits it: its menu label, subject and body.
    /// </summary>
    public class MessageTemplateEntry : INotifyPropertyChanged
    {
        private readonly MessageTemplateConfig config;

        public event PropertyChangedEventHandler PropertyChanged;

        public MessageTemplateEntry(MessageTemplateConfig config)
        {
            this.config = config;
        }

        public string MenuLabel
        {
            get { return config.menuLabel; }
            set { config.menuLabel = value; Notify("MenuLabel"); }
        }

        public string Subject
        {
            get { return config.subject; }
            set { config.subject = value; Notify("Subject"); }
        }

        public string Body
        {
            get { return config.body; }
            set { config.body = value; Notify("Body"); }
        }

        public MessageTemplateConfig GetEntry()
        {
            return config;
        }

        /// <summary>
        /// The names passed in must match the property names, or the bound fields will not refresh.
        /// </summary>
        private void Notify(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
