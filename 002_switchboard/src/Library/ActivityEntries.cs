/*
 * Builds the list of presence activities to choose for a user: one entry for each value of
 * IPresenceActivity, in enum order, each shown by its localized name. SelectActivity maps an
 * activity back to its entry, so a selection can be set from an activity.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using pelvovo.pbx;
using pelvovo.util;

namespace switchboard
{
    /// <summary>
    /// A presence activity to choose for a user of the PBX search.
    /// </summary>
    public class ActivityEntry
    {
        public IPresenceActivity activity;
        public int index;
        private readonly string display;

        public ActivityEntry(IPresenceActivity activity, int index, string display)
        {
            this.activity = activity;
            this.index = index;
            this.display = display;
        }

        public override string ToString()
        {
            return display;
        }
    }

    /// <summary>
    /// The presence activities the PBX knows: dnd from firmware version 800 on.
    /// </summary>
    public class ActivityEntries : ObservableCollection<ActivityEntry>
    {
        public ActivityEntries(int version)
        {
            EnumToLocalizedStringConverter converter = new EnumToLocalizedStringConverter();
            foreach (IPresenceActivity activity in Enum.GetValues(typeof(IPresenceActivity)))
            {
                // dnd is left out below version 800: with 799 it is skipped, with 800 it is
                // listed.
                if (activity == IPresenceActivity.dnd && version < 800) continue;
                // index is Count before the add, so it equals the entry's position in the
                // collection even when dnd was skipped.
                Add(new ActivityEntry(activity, Count, converter.Convert(activity, typeof(string), null, CultureInfo.CurrentCulture) as string));
            }
        }

        public ActivityEntry SelectActivity(IPresenceActivity activity)
        {
            foreach (ActivityEntry entry in this)
            {
                if (entry.activity == activity) return entry;
            }
            // null when the activity is not listed, as dnd is below version 800.
            return null;
        }
    }
}
