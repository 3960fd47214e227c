/*
 * Keeps an editable, observable list of message templates and converts it to and from arrays of
 * MessageTemplateConfig. SetEntries replaces the list with one MessageTemplateEntry wrapper per
 * config, AddEntry appends one, and GetEntries reads each wrapper back through GetEntry while
 * dropping blank templates. The ObservableCollection announces changes to items in the list, while
 * PropertyChanged fires only when the whole MessageEntries collection is replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Collections.ObjectModel;
using pelvovo.pbx;

namespace switchboard
{
    public class MessagesConfigViewModel : DependencyObject, INotifyPropertyChanged
    {
        private PropertyChangedEventHandler propertyChangedHandler;
        private MessageTemplateEntries _messageEntries;

        /// <summary>
        /// Handlers are stored in a private delegate field so that NotifyPropertyChanged can invoke
        /// that field directly.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add{propertyChangedHandler += value;}
            remove{propertyChangedHandler -= value;}
        }

        public MessagesConfigViewModel()
        {
            MessageEntries = new MessageTemplateEntries();
        }

        public object SelfRef
        {
            get
            {
                return this;
            }
        }

        public MessageTemplateEntries MessageEntries
        {
            get
            {
                return _messageEntries;
            }
            set
            {
                _messageEntries = value;
                NotifyPropertyChanged("MessageEntries");
            }
        }

        public void AddEntry(MessageTemplateConfig config)
        {
            MessageEntries.Add(new MessageTemplateEntry(config));
        }

        /// <summary>
        /// The list is cleared first, so it ends up holding exactly the given configs in their
        /// order. A null array throws from the foreach after the list has already been emptied.
        /// </summary>
        public void SetEntries(MessageTemplateConfig[] configs)
        {
            ClearEntries();
            foreach(var mc in configs) {
                MessageEntries.Add(new MessageTemplateEntry(mc));
            }
        }

        /// <summary>
        /// A template is kept when its body or its subject is non-empty. For example, three entries
        /// where the second has an empty body and subject give an array of two, in list order. When
        /// nothing is kept, the method returns null rather than an empty array.
        /// </summary>
        public MessageTemplateConfig[] GetEntries()
        {
            Queue<MessageTemplateConfig> configs = new Queue<MessageTemplateConfig>();

            for (int i = 0; i < MessageEntries.Count; i++)
            {
                var entry = MessageEntries[i].GetEntry();

                if (!String.IsNullOrEmpty(entry.body) || !String.IsNullOrEmpty(entry.subject))
                {
                    configs.Enqueue(entry);
                }
            }

            if (configs.Count <= 0)
            {
                return null;
            }
            else
            {
                MessageTemplateConfig[] ret = new MessageTemplateConfig[configs.Count];
                int pos = 0;

                // The queue keeps list order, so the array does too. The loop ends once the queue
                // is empty.
                for (var cfg = configs.Count > 0 ? configs.Dequeue() : null; cfg != null; )
                {
                    ret[pos++] = cfg;
                    cfg = configs.Count > 0 ? configs.Dequeue() : null;
                }

                return ret;
            }
        }

        public void ClearEntries()
        {
            MessageEntries.Clear();
        }

        protected void NotifyPropertyChanged(String info)
        {
            if (propertyChangedHandler != null)
            {
                propertyChangedHandler(this, new PropertyChangedEventArgs(info));
            }
        }
    }

    public class MessageTemplateEntries: ObservableCollection<MessageTemplateEntry>
    {
        public MessageTemplateEntries()
            :base()
        {
        }
    }
}
