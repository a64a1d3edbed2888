using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Windows.Forms;
using C1.Data.SchemaObjects;

namespace C1.Data
{
	/// <summary>
	/// A component that shows the data of one table view of a data set to bound controls.
	/// </summary>
	public class BaseDataTableSource : Component, IListSource
	{
		protected string m_diagramEntityName;
		protected ErrorEventHandler UpdateErrorEventField;
		private C1DataSet dataSet;
		private CurrencyManager traced;
		private DataRow currentRow;

		public BaseDataTableSource()
		{
		}

		public virtual void ShowAboutBox()
		{
		}

		/// <summary>
		/// The data set the table belongs to.
		/// </summary>
		public C1DataSet DataSet
		{
			get { return dataSet; }
			set
			{
				if (dataSet != null)
					dataSet.RemoveSource(this);
				dataSet = value;
				if (dataSet != null)
				{
					dataSet.AddSource(this);
					TraceNavigation(dataSet.BindingContext);
				}
			}
		}

		/// <summary>
		/// The data set definition the table view belongs to.
		/// </summary>
		public Diagram Diagram
		{
			get { return dataSet == null ? null : dataSet.CurrentDef; }
		}

		internal string TableViewName { get { return m_diagramEntityName; } }

		/// <summary>
		/// The data set builds its tables again on its next use.
		/// </summary>
		protected virtual void RefreshStructure()
		{
			if (dataSet != null)
				dataSet.Invalidate();
		}

		protected virtual void OnGetChildRows(C1DataRow row, ref ArrayList list, string relationName)
		{
		}

		protected virtual void OnGetParentRow(C1DataRow row, out C1DataRow parentRow, string relationName)
		{
			parentRow = null;
		}

		internal void RaiseGetChildRows(C1DataRow row, ref ArrayList list, string relationName)
		{
			OnGetChildRows(row, ref list, relationName);
		}

		internal void RaiseGetParentRow(C1DataRow row, out C1DataRow parentRow, string relationName)
		{
			OnGetParentRow(row, out parentRow, relationName);
		}

		/// <summary>
		/// Whether a changed row is written to the database as soon as the current position of
		/// the bound list leaves it.
		/// </summary>
		protected virtual bool TraceDataSetNavigation
		{
			get { return false; }
		}

		/// <summary>
		/// Raises UpdateError; returns whether a handler took it.
		/// </summary>
		protected internal bool OnUpdateError(Exception ex)
		{
			if (UpdateErrorEventField == null)
				return false;
			UpdateErrorEventField(this, new ErrorEventArgs(ex));
			return true;
		}

		internal void TraceNavigation(BindingContext context)
		{
			if (traced != null)
				traced.PositionChanged -= new EventHandler(OnPositionChanged);
			traced = null;
			currentRow = null;
			if (context == null || !TraceDataSetNavigation)
				return;
			traced = context[this] as CurrencyManager;
			if (traced == null)
				return;
			traced.PositionChanged += new EventHandler(OnPositionChanged);
			currentRow = CurrentRow();
		}

		private DataRow CurrentRow()
		{
			DataRowView view = traced.Position < 0 || traced.Position >= traced.Count ? null : traced.Current as DataRowView;
			return view == null ? null : view.Row;
		}

		private void OnPositionChanged(object sender, EventArgs e)
		{
			DataRow left = currentRow;
			currentRow = CurrentRow();
			if (left != null && left != currentRow && dataSet != null)
				dataSet.CommitRow(m_diagramEntityName, left);
		}

		bool IListSource.ContainsListCollection { get { return false; } }

		public IList GetList()
		{
			return dataSet == null ? new ArrayList() : dataSet.GetTableList(m_diagramEntityName);
		}
	}

	/// <summary>
	/// A component that takes the binding context of the form it serves.
	/// </summary>
	public class BaseFormAwareComponent : Component
	{
		private BindingContext bindingContext;

		protected BaseFormAwareComponent()
		{
		}

		public virtual void ShowAboutBox()
		{
		}

		/// <summary>
		/// The binding context of the form the bound controls are on.
		/// </summary>
		public BindingContext BindingContext
		{
			get { return bindingContext; }
			set
			{
				bindingContext = value;
				OnBindingContextChanged(this, EventArgs.Empty);
			}
		}

		protected virtual void OnBindingContextChanged(object sender, EventArgs e)
		{
		}
	}
}
