using System.Collections.Generic;

namespace pelvovo.pbx
{
    /// <summary>
    /// This class keeps track of the calls that belong to a conference (by the conferenceId)
    /// </summary>
    internal class ConferenceList
    {

        private System.Collections.Hashtable confs = new System.Collections.Hashtable();

        internal ConferenceList()
        { 
        }

        internal void Add(Call call)
        {
            // Calls without a conference id are never tracked, so Add and Remove both ignore them.
            if (call.confId == null || confs == null)
                return;

            // get the conferencse .. if the conf is not existing create it ..
            Conference conf = (Conference)confs[call.confId];
            // The first call seen for an id creates its conference, so there is no separate step
            // to open one.
            if (conf == null)
            {
                conf = new Conference(call.confId);
                confs.Add(conf.confId, conf);
            }

            // add the call
            conf.Add(call);
        }

        internal void Remove(Call call, bool update_leg2)
        {
            if (call.confId == null || confs.Count == 0)
                return;

            // get the conference
            Conference conf = (Conference)confs[call.confId];
            if (conf != null)
            {
                // remove the call 
                conf.Remove(call);
                if (conf.calls != null)
                {

                    // The leg2 details of a leaving call are handed on only when the caller asks
                    // for it and the call has a leg2 number or name.
                    if (update_leg2 && (call.leg2_e164 != null || call.leg2_h323 != null))
                    {
                        // iterate through calls .. to update the leg2 infos
                        // when Host left
                        System.Collections.IEnumerator callEnumerator = conf.calls.GetEnumerator();
                        while (callEnumerator.MoveNext())
                        {
                            System.Collections.DictionaryEntry current = (System.Collections.DictionaryEntry)callEnumerator.Current;
                            Call other = (Call)current.Value;

                            // Only calls with no leg2 number and no leg2 name are filled, so leg2
                            // data a call already has is never overwritten.
                            if (string.IsNullOrEmpty(other.leg2_e164) && string.IsNullOrEmpty(other.leg2_h323))
                            {
                                other.leg2_e164 = call.leg2_e164;
                                other.leg2_h323 = call.leg2_h323;

                                // The original leg2 values are copied only if the leaving call has
                                // at least one of them; otherwise the receiving call keeps its
                                // own.
                                if (call.leg2orig_e164 != null || call.leg2orig_h323 != null)
                                {
                                    other.leg2orig_e164 = call.leg2orig_e164;
                                    other.leg2orig_h323 = call.leg2orig_h323;
                                }
                            }
                        }
                    }

                    // remove the conference entry from the list .. if conference is empty
                    if (conf.calls.Count == 0)
                    {
                        // An emptied conference is dropped from the table, so count_calls returns
                        // 0 for it and the next Add with that id starts a new one.
                        conf.Clear();
                        confs.Remove(call.confId);
                    }
                }
            }
        }

        /// <summary>
        /// Clears all conferences and calls from the lists
        /// </summary>
        internal void Clear()
        { 
            // Each conference is cleared, but its entry stays in the table.
            System.Collections.IEnumerator confEnumerator = confs.GetEnumerator();
            while (confEnumerator.MoveNext())
            { 
                System.Collections.DictionaryEntry current = (System.Collections.DictionaryEntry)confEnumerator.Current;
                Conference conf = (Conference)current.Value;
                conf.Clear();
            }
        
        }

        /// <summary>
        /// Return the count of calls in a conferences
        /// </summary>
        /// <param name="confId"></param>
        /// <returns></returns>
        internal int count_calls(string confId)
        {
            // A null or empty id counts as zero calls rather than a lookup.
            if (confId == null || confId.Length < 1)
                return 0;

            // get the conference
            Conference conf = (Conference)confs[confId];
            if (conf != null)
                return conf.calls.Count;
            else 
                return 0;

        }

    }

}
