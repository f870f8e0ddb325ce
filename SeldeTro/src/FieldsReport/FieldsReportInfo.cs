/*
 * Report entry that pairs a field or feature node, passed to the FieldInfo base, with a message
 * fixed at construction; the debugger shows its field name.
 */
using System.Diagnostics;

namespace SeldeTro.FieldsReport
{
	[DebuggerDisplay("Name={Field.Name}")]
	public class FieldsReportInfo : FieldInfo
	{
		public FieldsReportInfo(IAcpField field, string message):base(field)
		{
            Message = message;
		}

        public FieldsReportInfo(IAcpFeatureNode node, string message)
            : base(node)
		{
            Message = message;
		}

        public string Message { get; private set; }
    }
}
