using System;
using System.IO;
using Mono.Data.Sqlite;

namespace C1.Data.Tests
{
	/// <summary>
	/// A SQLite file made for one test: Customers (INTEGER PRIMARY KEY, a text column with a
	/// length, a nullable column) and Orders with a foreign key to it.
	/// </summary>
	internal sealed class Db : IDisposable
	{
		public readonly string File = Path.Combine(Path.GetTempPath(), "c1data-" + Guid.NewGuid().ToString("N") + ".db");

		public Db()
		{
			C1.Win.ProviderInfo.TestsBegin = true;
			Exec("CREATE TABLE Customers (Id INTEGER PRIMARY KEY, Name VARCHAR(40) NOT NULL, City TEXT NULL)");
			Exec("CREATE TABLE Orders (OrderId INTEGER PRIMARY KEY, CustomerId INTEGER NOT NULL REFERENCES Customers(Id), Amount DECIMAL(10,2))");
			Exec("INSERT INTO Customers (Name, City) VALUES (?, ?), (?, ?), (?, ?)", "Ann", "Oslo", "Bob", null, "Cid", "Rome");
			Exec("INSERT INTO Orders (CustomerId, Amount) VALUES (?, ?), (?, ?), (?, ?)", 1, 10.5m, 1, 20m, 2, 7m);
		}

		public string ConnectionString { get { return "Provider=SQLite;Data Source=" + File; } }

		public void Exec(string sql, params object[] values)
		{
			Scalar(sql, values);
		}

		/// <summary>
		/// Runs a statement with its values as parameters, in the order of its placeholders.
		/// </summary>
		public object Scalar(string sql, params object[] values)
		{
			using (SqliteConnection cn = new SqliteConnection("Data Source=" + File))
			{
				cn.Open();
				using (SqliteCommand cmd = new SqliteCommand(sql, cn))
				{
					foreach (object value in values)
						cmd.Parameters.Add(new SqliteParameter(null, value ?? DBNull.Value));
					return cmd.ExecuteScalar();
				}
			}
		}

		public void Dispose()
		{
			SqliteConnection.ClearAllPools();
			System.IO.File.Delete(File);
		}
	}
}
