using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using C1.Data.Express;
using Mono.Data.Sqlite;

// Makes a SQLite file, then uses the library as a form would: a connection and a table on it,
// Fill, a change, Update, and the rows printed.
class Program
{
	static int Main()
	{
		string file = Path.Combine(Path.GetTempPath(), "c1data-example.db");
		File.Delete(file);
		using (SqliteConnection cn = new SqliteConnection("Data Source=" + file))
		{
			cn.Open();
			new SqliteCommand("CREATE TABLE Customers (Id INTEGER PRIMARY KEY, Name VARCHAR(40))", cn).ExecuteNonQuery();
			SqliteCommand insert = new SqliteCommand("INSERT INTO Customers (Name) VALUES (?), (?)", cn);
			insert.Parameters.Add(new SqliteParameter(null, "Ann"));
			insert.Parameters.Add(new SqliteParameter(null, "Bob"));
			insert.ExecuteNonQuery();
		}
		try
		{
			SeltaTiaConnection connection = new SeltaTiaConnection();
			connection.ConnectionString = "Provider=SQLite;Data Source=" + file;
			SeltaTiaTable customers = new SeltaTiaTable();
			customers.ConnectionComponent = connection;
			customers.DbTableName = "Customers";
			connection.Fill();
			DataView rows = (DataView)((IListSource)customers).GetList();
			rows[0]["Name"] = "Anna";
			connection.Update();
			foreach (DataRowView row in rows)
				Console.WriteLine(row["Id"] + " " + row["Name"]);
			return 0;
		}
		catch (LicenseException e)
		{
			Console.WriteLine("The licence check refused the components: " + e.Message);
			return 1;
		}
	}
}
