/*
 * The typed DataSet behind MainForm's grid: one table JobStatus, a row per CopyJob, with the
 * job's status text, file name, source folder, and the message and stack trace of its error.
 */
using System;
using System.Data;

namespace AutoDCF
{
	[Serializable]
	public class JobStatusDataSet : DataSet
	{
		private JobStatusDataTable tableJobStatus;

		public JobStatusDataSet()
		{
			this.DataSetName = "JobStatusDataSet";
			this.tableJobStatus = new JobStatusDataTable();
			this.Tables.Add(this.tableJobStatus);
		}

		public JobStatusDataTable JobStatus
		{
			get { return this.tableJobStatus; }
		}

		public class JobStatusDataTable : DataTable
		{
			public JobStatusDataTable() : base("JobStatus")
			{
				foreach (string name in new string[] { "Status", "FileName", "Source", "Error", "StackTrace" })
				{
					this.Columns.Add(name, typeof(string));
				}
			}

			public JobStatusRow this[int index]
			{
				get { return (JobStatusRow)this.Rows[index]; }
			}

			public JobStatusRow AddJobStatusRow(string Status, string FileName, string Source, string Error, string StackTrace)
			{
				JobStatusRow row = (JobStatusRow)this.NewRow();
				row.ItemArray = new object[] { Status, FileName, Source, Error, StackTrace };
				this.Rows.Add(row);
				return row;
			}

			protected override Type GetRowType()
			{
				return typeof(JobStatusRow);
			}

			protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
			{
				return new JobStatusRow(builder);
			}
		}

		public class JobStatusRow : DataRow
		{
			internal JobStatusRow(DataRowBuilder rb) : base(rb)
			{
			}

			public string Status
			{
				get { return GetString("Status"); }
				set { SetString("Status", value); }
			}

			public string FileName
			{
				get { return GetString("FileName"); }
				set { SetString("FileName", value); }
			}

			public string Source
			{
				get { return GetString("Source"); }
				set { SetString("Source", value); }
			}

			public string Error
			{
				get { return GetString("Error"); }
				set { SetString("Error", value); }
			}

			public string StackTrace
			{
				get { return GetString("StackTrace"); }
				set { SetString("StackTrace", value); }
			}

			// DBNull は null として返す
			private string GetString(string column)
			{
				object o = this[column];
				return (o == DBNull.Value) ? null : (string)o;
			}

			private void SetString(string column, string value)
			{
				this[column] = (value == null) ? (object)DBNull.Value : value;
			}
		}
	}
}
