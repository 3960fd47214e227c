/*
 * A plain data holder for IUserCfg: diversions, gi and description each read and write their own
 * backing field with no checks, and the diversions array is stored and returned as the same
 * reference.
 */
using pelvovo.util;

namespace pelvovo.pbx
{
    /// <summary>
    /// Implementation of the IUserCfg interface
    /// </summary>
    internal class UserCfg : IUserCfg
    {
        /// Access functions
        IDiversion[] p_diversions;
        string p_gi;
        string p_description;
        public UserCfg()
        {
        }
        public IDiversion[] diversions
        {
            get { return p_diversions; }
            set { p_diversions = value; }
        }
        public string gi
        {
            get { return p_gi; }
            set { p_gi = value; }
        }
        public string description
        {
            get { return p_description; }
            set { p_description = value; }
        }
    }
}
