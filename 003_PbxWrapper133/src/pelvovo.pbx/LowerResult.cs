using System;

namespace pelvovo.pbx
{
	/// <summary>
	/// The result of a request that Lower hands up to Upper (UpperMethodResult).
	/// </summary>
	internal class LowerResult
	{
		internal object result;
		internal object userState;
		internal Exception error;

		/// <summary>
		/// Stores the three values as given; none is checked, so any may be null.
		/// </summary>
		internal LowerResult(object result, object userState, Exception error)
		{
			this.result = result;
			this.userState = userState;
			this.error = error;
		}
	}

	/// <summary>
	/// One user found by FindUser, with the number of users found and its position among them.
	/// </summary>
	internal class LowerFindUserResult : LowerResult
	{
		internal int total;
		internal int curZIndex;

		/// <summary>
		/// total and curZIndex are stored unchecked alongside the base values.
		/// </summary>
		internal LowerFindUserResult(object result, object userState, Exception error, int total, int curZIndex)
			: base(result, userState, error)
		{
			this.total = total;
			this.curZIndex = curZIndex;
		}
	}
}
