using System.Collections;
using System.ComponentModel;

namespace C1.Data.Express
{
	/// <summary>
	/// A view component that shows an express table.
	/// </summary>
	[Designer("C1.Data.Express.Designers.SeltaTiaViewComponentDesigner, C1.Data.Design")]
	public class SeltaTiaView : Component
	{
		internal static ArrayList ActiveViews;
		private SeltaTiaTable expressTable;

		public SeltaTiaView()
		{
			lock (typeof(SeltaTiaTable))
			{
				if (ActiveViews == null)
					ActiveViews = new ArrayList();
				ActiveViews.Add(this);
			}
		}

		public SeltaTiaTable ExpressTable
		{
			get { return expressTable; }
		}

		internal void SetExpressTable(SeltaTiaTable table)
		{
			expressTable = table;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				lock (typeof(SeltaTiaTable))
					ActiveViews.Remove(this);
			base.Dispose(disposing);
		}
	}
}
