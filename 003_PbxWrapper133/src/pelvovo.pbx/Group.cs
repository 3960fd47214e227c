/*
 * A plain data holder for IGroup: each of the four properties reads and writes its own backing
 * field with no checks, and name and active can also be set through their public fields.
 */
namespace pelvovo.pbx
{
    /// <summary>
    /// Implementation of the IGroup interface
    /// </summary>
    internal class Group : IGroup
    {
        public string p_name;
        public bool p_active;
        private int p_memberCount;
        private string p_dyn;

        public string name
        {
            get { return p_name; }
            set { p_name = value; }
        }
        public bool active
        {
            get { return p_active; }
            set { p_active = value; }
        }
        public int memberCount
        {
            get { return p_memberCount; }
            set { p_memberCount = value; }
        }
        public string dyn
        {
            get { return p_dyn; }
            set { p_dyn = value; }
        }
        public Group()
        {
        }
    }
}
