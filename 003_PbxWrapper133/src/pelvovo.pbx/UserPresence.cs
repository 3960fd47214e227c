/*
 * Holds one user's presence as a mutable value: the constructor sets the activity, its flag, the
 * status and the note, and each property reads or overwrites one field. Hide blanks the status,
 * the note and the activity flag and sets a local hidden marker, but leaves the activity value
 * itself unchanged.
 */
using System;

namespace pelvovo.pbx
{
    public class UserPresence : IPresence
    {
        /// <summary>
        /// User passes activity unknown with the flag false when no activity was sent, and a null
        /// note when none was given.
        /// </summary>
        public UserPresence(bool hasPresenceActivity, IPresenceActivity presenceActivity, String status, String note)
        {
            this._hasPresenceActivity = hasPresenceActivity;
            this._presenceActivity = presenceActivity;
            this._status = status;
            this._note = note;
        }

        /// <summary>
        /// Afterwards status and note are null, so readers of a hidden presence must handle null
        /// strings.
        /// </summary>
        public void Hide()
        {
            isLocallyHidden = true;
            hasPresenceActivity = false;
            note = null;
            status = null;
        }

        public bool isLocallyHidden
        {
            get { return this._isLocallyHidden; }
            set { this._isLocallyHidden = value; }
        }

        public bool hasPresenceActivity
        {
            get { return this._hasPresenceActivity; }
            set { this._hasPresenceActivity = value; }
        }

        public IPresenceActivity presenceActivity
        {
            get { return this._presenceActivity; }
            set { this._presenceActivity = value; }
        }

        public string status
        {
            get { return this._status; }
            set { this._status = value; }
        }

        public string note
        {
            get { return this._note; }
            set { this._note = value; }
        }


        private String _status;
        private String _note;
        private bool _hasPresenceActivity;
        private bool _isLocallyHidden;
        private IPresenceActivity _presenceActivity;
    }
}
