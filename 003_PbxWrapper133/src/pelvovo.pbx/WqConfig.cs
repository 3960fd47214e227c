using System;
using pelvovo.util;

namespace pelvovo.pbx
{
	/// <summary>
	/// A time span of a night switch (pseudo bool object of the PBX): days and start/end time.
	/// </summary>
	public class TimeMap
	{
		public string tmDays;
		public string tmStart_h;
		public string tmStart_m;
		public string tmEnd_h;
		public string tmEnd_m;

		public TimeMap(string days, string start_h, string start_m, string end_h, string end_m)
		{
			tmDays = days;
			tmStart_h = start_h;
			tmStart_m = start_m;
			tmEnd_h = end_h;
			tmEnd_m = end_m;
		}
	}

	/// <summary>
	/// What a night switch query found at the PBX.
	/// </summary>
	public class WqQueryResult
	{
		/// <summary>
		/// stateOnly is set only by the caller of a query. The other three flags are filled in
		/// while the night switch query runs.
		/// </summary>
		public bool stateOnly;
		public bool hasBoolDifference;
		public bool isBoolFound;
		public bool isWqFound;

		/// <summary>
		/// This resets stateOnly as well, so a set context always starts from an all-false result.
		/// </summary>
		public void clear()
		{
			stateOnly = hasBoolDifference = isBoolFound = isWqFound = false;
		}
	}

	/// <summary>
	/// The configuration of a waiting queue ("wqs" in swconfig.xml): its night switch, the
	/// diversion taken at night and the time maps of the switch.
	/// </summary>
	public class WqConfig
	{
		public string wqIndex;
		public string wqName;
		public string divNightSwitch;
		public IBoolState boolState;
		public TimeMap[] maps;
		public bool showConnectedCalls;
		/// <summary>
		/// volatileBoolState has meaning only when volatileBoolStateSpecified is true. The state
		/// query writes both, and writes false/false when the reply carries no state attribute.
		/// </summary>
		public bool volatileBoolState;
		public bool volatileBoolStateSpecified;
		public WqQueryResult queryResult = new WqQueryResult();

		public WqConfig(string wqIndex, string wqName, string divNightSwitch, IBoolState boolState, TimeMap[] maps, bool showConnectedCalls)
		{
			this.wqIndex = wqIndex;
			this.wqName = wqName;
			this.divNightSwitch = divNightSwitch;
			this.boolState = boolState;
			this.maps = maps;
			this.showConnectedCalls = showConnectedCalls;
		}

		/// <returns>The cn of the pseudo bool object that switches the queue (see Upper.ConfigSetWqConfig).</returns>
		public string ComposeNameForBoolObject()
		{
			// Example: queue "sales" gives "sales-nightswitch". The show, state and submit
			// requests and the cd lookup all use this name, so it must stay the same across them.
			return wqName + "-nightswitch";
		}

		public void Trace(string label)
		{
			if (!Tracer.traceToBuf) return;

			Tracer.WriteLine("{0}: wq={1}-{2} div={3} boolState={4} volatileState={5}/{6} show-connected-calls={7}", label,
				wqIndex, wqName, divNightSwitch, boolState, volatileBoolState, volatileBoolStateSpecified, showConnectedCalls);
			if (maps == null) return;
			foreach (TimeMap map in maps)
			{
				if (map != null)
					Tracer.WriteLine("    days={0} start={1}:{2} end={3}:{4}", map.tmDays, map.tmStart_h, map.tmStart_m, map.tmEnd_h, map.tmEnd_m);
			}
		}
	}

	/// <summary>
	/// A message template ("message-templates" in swconfig.xml) offered when a message is sent.
	/// </summary>
	public class MessageTemplateConfig
	{
		public string menuLabel;
		public string subject;
		public string body;
	}
}
