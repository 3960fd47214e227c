/*
 * Defines view models for call lists and soft keys. MySoftKeyViewModel is the base for soft keys:
 * it records the key type, raises PropertyChanged for bound properties, and takes the application
 * interface from the main window. MySoftKeyJoinGroupViewModel uses that interface to join or leave
 * a named group on each ToggleState call, flipping its State between Active and Idle.
 * ActiveCallsInControlViewModel adds nothing to CallEntriesViewModel beyond its own type.
 */
using System;
using System.Linq;
using pelvovo.pbx;
using System.ComponentModel;
using System.Windows;

namespace switchboard
{
    internal class ActiveCallsInControlViewModel : CallEntriesViewModel
    {
        public ActiveCallsInControlViewModel()
            : base()
        {
        }
    }

    internal class MySoftKeyJoinGroupViewModel : MySoftKeyViewModel
    {
        private SoftKeyState state;
        private string group;

        public MySoftKeyJoinGroupViewModel()
            : base(SoftKeyType.JoinGroup)
        {}

        public object SelfRef
        {
            get 
            {
                return this; 
            }
            // The setter ignores its value, so the property always returns the instance itself.
            set 
            { 
            }
        }

        public SoftKeyState State
        {
            set
            {
                state = value;
                NotifyPropertyChanged("State");
            }
            get
            {
                return state;
            }
        }

        public string Group
        {
            set
            {
                group = value;
                NotifyPropertyChanged("Group");
            }
            get
            {
                return group;
            }
        }

        /// <summary>
        /// Active leaves Group and becomes Idle, while Idle or Unknown joins Group and becomes
        /// Active. Any other state value leaves the key unchanged. State changes as soon as the
        /// asynchronous request is started, without waiting for its outcome.
        /// </summary>
        internal override void ToggleState()
        {
            switch (State)
            {
                case SoftKeyState.Active:
                    {
                        swApp.pbx.JoinLeaveGroupAsync(swApp.mainUser.cn, Group, false, JoinLeaveGroupOperation.Leave, null);
                        State = SoftKeyState.Idle;
                        break;
                    }
                case SoftKeyState.Unknown:
                case SoftKeyState.Idle:
                    {
                        swApp.pbx.JoinLeaveGroupAsync(swApp.mainUser.cn, Group, false, JoinLeaveGroupOperation.Join, null);
                        State = SoftKeyState.Active;
                        break;
                    }
            }
        }
    }

    internal abstract class MySoftKeyViewModel : INotifyPropertyChanged
    {
        protected ISwitchboardApp swApp;
        private SoftKeyType keyType;
        private PropertyChangedEventHandler propertyChangedHandler;

        internal abstract void ToggleState();

        public event PropertyChangedEventHandler PropertyChanged
        {
            add{propertyChangedHandler += value;}
            remove{propertyChangedHandler -= value;}
        }

        public SoftKeyType KeyType
        {
            set
            {
                keyType = value;
                NotifyPropertyChanged("KeyType");
            }

            get
            {
                return keyType;
            }
        }

        public MySoftKeyViewModel( SoftKeyType softType )
        {
            // The type check is an exact match, so swApp is set only when the main window's type
            // is exactly Window1. In every other case, including a subclass of Window1 or no main
            // window, it stays null.
            if( Application.Current.MainWindow != null &&
                Application.Current.MainWindow.GetType() == typeof(Window1))
            {
                swApp = (ISwitchboardApp)Application.Current.MainWindow;
            }
            // This raises PropertyChanged from the constructor, before any handler can have been
            // attached.
            KeyType = softType;
        }

        protected void NotifyPropertyChanged( String info )
        {
            if(propertyChangedHandler != null)
            {
                propertyChangedHandler(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
