/*
 * Maps a search Operator to its display text. The wildcard match text comes from localized
 * resources, and the comparison operators map to fixed symbols.
 */
using Sony.RaldaVo.Kernel;
using log4net;
using SyncMenuItem = Syncfusion.Windows.Forms.MenuItem;
using SyncListView = Syncfusion.Windows.Forms.Grid.GridListControl;

namespace Sony.RaldaVo.MediaMgr
{
	public class OperatorFace
	{
		public static string GetDisplayName(Operator op)
		{
			ResourceFactory factory = ResourceFactory.GetInstance();
			switch (op)
			{
				case Operator.WildcardTextMatch:
					return factory.GetString("operatorEnumWildcardTextMatch");
				case Operator.Equals:
					return "=";
				case Operator.GreaterThan:
					return ">";
				case Operator.GreaterThanOrEquals:
					return ">=";
				case Operator.LessThan:
					return "<";
				case Operator.LessThanOrEquals:
					return "<=";
				// Any Operator value without a case here, such as an undefined value cast to the
				// enum, raises MediaMgrException.
				default:
					throw new MediaMgrException("Unexpected operator enum.");
			}
		}
	}
}
