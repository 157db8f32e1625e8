// Stand-in for the ExcelDataReader.DataSet package (not served): reads every worksheet of an
// IExcelDataReader into a DataTable of a DataSet, the first row giving the column names on request.
using System;
using System.Data;

namespace ExcelDataReader
{
    public class ExcelDataTableConfiguration
    {
        /// <summary>Take the column names from the first row instead of Column0, Column1, ...</summary>
        public bool UseHeaderRow { get; set; }
    }

    public class ExcelDataSetConfiguration
    {
        /// <summary>Called once per worksheet, positioned on it.</summary>
        public Func<IExcelDataReader, ExcelDataTableConfiguration> ConfigureDataTable { get; set; }
    }

    public static class ExcelDataReaderExtensions
    {
        public static DataSet AsDataSet(this IExcelDataReader reader, ExcelDataSetConfiguration configuration = null)
        {
            var dataset = new DataSet();
            reader.Reset();
            do
            {
                var tableConfig = configuration?.ConfigureDataTable?.Invoke(reader) ?? new ExcelDataTableConfiguration();
                var table = new DataTable(reader.Name);
                var first = true;
                while (reader.Read())
                {
                    if (first)
                    {
                        first = false;
                        for (var i = 0; i < reader.FieldCount; i++)
                        {
                            var name = tableConfig.UseHeaderRow ? Convert.ToString(reader.GetValue(i)) : null;
                            if (string.IsNullOrEmpty(name) || table.Columns.Contains(name))
                                name = "Column" + i;
                            table.Columns.Add(name, typeof(object));
                        }
                        if (tableConfig.UseHeaderRow)
                            continue;
                    }
                    var row = table.NewRow();
                    for (var i = 0; i < reader.FieldCount && i < table.Columns.Count; i++)
                        row[i] = reader.GetValue(i) ?? DBNull.Value;
                    table.Rows.Add(row);
                }
                dataset.Tables.Add(table);
            } while (reader.NextResult());
            return dataset;
        }
    }
}
