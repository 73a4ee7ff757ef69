using System.Collections.Generic;

namespace ErrorTracking
{
	internal static class ErrorLog
	{
		internal static long RecordStatus(StatusCode status)
		{
			if (status == StatusCode.Success)
			{
				ErrorLog.statuses.Clear();
			}
			else
			{
				ErrorLog.statuses.Add(status);
			}
			return ErrorLog.statuses.Count;
		}

		internal static long PeekFirstError()
		{
			if (ErrorLog.statuses.Count > 0)
			{
				return (long)ErrorLog.statuses[0];
			}
			return 0L;
		}

		private static List<StatusCode> statuses = new List<StatusCode>();
	}
}
