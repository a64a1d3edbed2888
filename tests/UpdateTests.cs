using System;
using System.Collections;
using System.Data;
using C1.Data.Express;
using Xunit;

namespace C1.Data.Tests
{
	public class UpdateTests
	{
		[Fact]
		public void UpdateWritesChangedAddedAndDeletedRows()
		{
			using (Db db = new Db())
			{
				SeltaTiaTable table = TableTests.Table(db, "Customers");
				SeltaTiaConnection conn = table.ExpressConnection;
				ArrayList events = new ArrayList();
				conn.BeforeUpdate += delegate { events.Add("before"); };
				conn.AfterUpdate += delegate { events.Add("after"); };
				conn.BeforeUpdateRow += delegate { events.Add("conn row"); };
				table.AfterUpdateRow += delegate { events.Add("table row"); };
				// The list already holds the table's rows here, although Fill was never called.
				DataView rows = (DataView)TableTests.Rows(table);
				rows[0]["City"] = "Bergen";
				rows[1].Delete();
				DataRowView added = rows.AddNew();
				added["Name"] = "Dan";
				added.EndEdit();
				Assert.True(conn.HasChanges());
				Assert.True(conn.HasChanges(DataRowStateEnum.Deleted));
				// An added row holds a temporary Id of -1 until Update replaces it with the
				// database key, 4 here after three customers.
				Assert.Equal(-1L, added["Id"]);

				conn.Update();

				Assert.False(conn.HasChanges());
				Assert.Equal(4L, added["Id"]);
				Assert.Equal("Bergen", db.Scalar("SELECT City FROM Customers WHERE Id = ?", 1));
				Assert.Equal(0L, db.Scalar("SELECT COUNT(*) FROM Customers WHERE Id = ?", 2));
				Assert.Equal("Dan", db.Scalar("SELECT Name FROM Customers WHERE Id = ?", 4));
				// Each Update raises one before and one after event. Each row, whether modified,
				// deleted or added, raises the connection's row event before the table's.
				Assert.Equal("before,conn row,table row,conn row,table row,conn row,table row,after", string.Join(",", (string[])events.ToArray(typeof(string))));
			}
		}

		[Fact]
		public void HandlersReplaceCommandsAndRefusedRowsRaiseUpdateError()
		{
			using (Db db = new Db())
			{
				SeltaTiaTable table = TableTests.Table(db, "Customers");
				SeltaTiaConnection conn = table.ExpressConnection;
				DataView rows = (DataView)TableTests.Rows(table);
				table.BeforeUpdateRow += delegate (object s, RowUpdateEventArgs e)
				{
					IDbCommand cmd = (IDbCommand)e.UpdateCommand;
					// The handler may rewrite the command text. The parameters keep their order
					// (City, Id), so upper(?) receives the new City.
					cmd.CommandText = "UPDATE Customers SET City = upper(?) WHERE Id = ?";
				};
				rows[0]["City"] = "Bergen";
				conn.Update();
				Assert.Equal("BERGEN", db.Scalar("SELECT City FROM Customers WHERE Id = ?", 1));

				table = TableTests.Table(db, "Customers");
				conn = table.ExpressConnection;
				rows = (DataView)TableTests.Rows(table);
				ArrayList errors = new ArrayList();
				conn.UpdateError += delegate (object s, DataSetEventArgs e) { errors.Add("conn"); };
				table.UpdateError += delegate (object s, System.IO.ErrorEventArgs e) { errors.Add(e.GetException().GetType().Name); };
				DataRowView row = rows.AddNew();
				// The database refuses a row without a Name. The connection's UpdateError fires
				// before the table's, and the row stays Added.
				row["City"] = "Nowhere";
				row.EndEdit();
				conn.Update();
				Assert.Equal(new object[] { "conn", "SqliteException" }, errors.ToArray());
				Assert.True(conn.HasChanges(DataRowStateEnum.Added));

				// Clearing e.Error counts the row as written. Pending changes are cleared and
				// UpdateError is not raised again.
				conn.AfterUpdateRow += delegate (object s, RowUpdateEventArgs e) { e.Error = null; };
				conn.Update();
				Assert.False(conn.HasChanges());
				Assert.Equal(2, errors.Count);
			}
		}

		[Fact]
		public void ListHonoursReadOnlyAllowAddNewAndAllowDelete()
		{
			using (Db db = new Db())
			{
				SeltaTiaTable table = TableTests.Table(db, "Customers");
				table.AllowAddNew = false;
				table.AllowDelete = false;
				table.ExpressConnection.Fill();
				DataView rows = (DataView)TableTests.Rows(table);
				// After a Fill, AllowAddNew and AllowDelete show up as the view's flags, and
				// ReadOnly turns off AllowEdit.
				Assert.False(rows.AllowNew);
				Assert.False(rows.AllowDelete);
				Assert.True(rows.AllowEdit);
				table.ReadOnly = true;
				table.ExpressConnection.Fill();
				Assert.False(((DataView)TableTests.Rows(table)).AllowEdit);
			}
		}

		[Fact]
		public void AcceptAndRejectChanges()
		{
			using (Db db = new Db())
			{
				SeltaTiaTable table = TableTests.Table(db, "Customers");
				SeltaTiaConnection conn = table.ExpressConnection;
				DataView rows = (DataView)TableTests.Rows(table);
				rows[0]["Name"] = "Changed";
				Assert.True(conn.HasChanges(DataRowStateEnum.Modified));
				Assert.False(conn.HasChanges(DataRowStateEnum.Added));
				// Restores the values as fetched.
				conn.RejectChanges();
				Assert.Equal("Ann", rows[0]["Name"]);
				rows[0]["Name"] = "Changed";
				// Marks the edit as original without writing it, so Update sends nothing and the
				// database keeps "Ann".
				conn.AcceptChanges();
				Assert.False(conn.HasChanges());
				conn.Update();
				Assert.Equal("Ann", db.Scalar("SELECT Name FROM Customers WHERE Id = ?", 1));
			}
		}
	}
}
