/*
 * Find result entry that wraps a field through FieldInfo, with a settable Index.
 */
using System;

namespace SeldeTro.FindResult
{
	public class FindResultInfo : FieldInfo
	{
		public FindResultInfo(IAcpField field)
			: base(field)
		{
		}
		public int Index { get; set; }
	}
}
