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
			Exec("CREATE TABLE Customers (Id INTEGER PRIMARY KEY, Name VARCHAR(40) NOT NULL, City TEXT NULL)",
				"CREATE TABLE Orders (OrderId INTEGER PRIMARY KEY, CustomerId INTEGER NOT NULL REFERENCES Customers(Id), Amount DECIMAL(10,2))",
				"INSERT INTO Customers (Name, City) VALUES ('Ann', 'Oslo'), ('Bob', NULL), ('Cid', 'Rome')",
				"INSERT INTO Orders (CustomerId, Amount) VALUES (1, 10.5), (1, 20), (2, 7)");
		}

		public string ConnectionString { get { return "Provider=SQLite;Data Source=" + File; } }

		public void Exec(params string[] sql)
		{
			using (SqliteConnection cn = new SqliteConnection("Data Source=" + File))
			{
				cn.Open();
				foreach (string s in sql)
					using (SqliteCommand cmd = new SqliteCommand(s, cn))
						cmd.ExecuteNonQuery();
			}
		}

		public object Scalar(string sql)
		{
			using (SqliteConnection cn = new SqliteConnection("Data Source=" + File))
			{
				cn.Open();
				using (SqliteCommand cmd = new SqliteCommand(sql, cn))
					return cmd.ExecuteScalar();
			}
		}

		public void Dispose()
		{
			SqliteConnection.ClearAllPools();
			System.IO.File.Delete(File);
		}
	}
}
