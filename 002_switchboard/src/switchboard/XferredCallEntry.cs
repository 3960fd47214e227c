using pelvovo.pbx;

namespace switchboard
{
    /// <summary>
    /// A call the operator transferred, watched until its target takes it; it can be fetched back.
    /// </summary>
    public class XferredCallEntry : CallEntry
    {
        /// <summary>
        /// Passes every argument unchanged to CallEntry; this type adds no state of its own.
        /// </summary>
        public XferredCallEntry(ICall call, string _from, string _for, string _info, int _callstate, bool _isDiverted, int _listIndex)
            : base(call, _from, _for, _info, _callstate, _isDiverted, _listIndex)
        {
        }
    }
}
