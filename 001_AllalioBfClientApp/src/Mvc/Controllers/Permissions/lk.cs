namespace Allalio.Bf.Client.App.Mvc.Controllers.Permissions
{
	/// <summary>
	/// Pairs a row's role kind with the row itself, so the rows can be grouped by kind.
	/// </summary>
	public class lk<TKind, TDataObject>
	{
		public lk(TKind kind, TDataObject dataObject)
		{
			Kind = kind;
			DataObject = dataObject;
		}

		public TKind Kind { get; private set; }

		public TDataObject DataObject { get; private set; }
	}
}
