/*
 * Holds one group row for data binding: name, active flag, member count and an even-position flag.
 * Each setter stores its value and raises PropertyChanged with the property's name. The
 * constructor keeps the position and derives the even flag from it.
 */
using System.ComponentModel;
using pelvovo;
using pelvovo.pbx;

namespace switchboard
{
    public class GroupEntry : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public GroupEntry(int pos, string name, bool active, int members)
        {
            index = pos;
            // Position 0 or 2 gives PosEven true, and 1 or 3 gives false; a negative odd position
            // leaves remainder -1, which is also false.
            EvenOdd(pos);
            Name = name;
            Active = active;
            MemberCount = members;
        }

        internal void EvenOdd(int pos)
        {
            PosEven = (pos % 2 == 0);
        }

        public bool PosEven
        {
            get { return _posEven; }
            set
            {
                _posEven = value;
                NotifyPropertyChanged("PosEven");
            }
        } 
        private bool _posEven;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyPropertyChanged("Name");
            }
        }
        private string _name;

        public bool Active
        {
            get { return _active; }
            set
            {
                _active = value;
                NotifyPropertyChanged("Active");
            }
        }
        private bool _active;

        public int MemberCount
        {
            get { return _memberCount; }
            set
            {
                _memberCount = value;
                NotifyPropertyChanged("MemberCount");
            }
        }
        private int _memberCount;

        /// <summary>
        /// Position given to the constructor; EvenOdd only changes PosEven and leaves this field as
        /// it was.
        /// </summary>
        internal int index;

        private void NotifyPropertyChanged(string info)
        {
            // Nothing is raised while no handler is attached, as in the constructor before any
            // binding exists.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
