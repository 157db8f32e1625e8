/*
 * Reads a spreadsheet or CSV file and copies the column values of one selected row into a
 * credential. CreateTracker gives each new tracker the next value of the provider's LatestIndex
 * counter. Execute then loads the file into a DataSet, picks the worksheet and filters its rows
 * with the provider's RowFilter after filling in credential parameters. It writes the row at the
 * tracker's index, or at the fixed AlwaysRecord index, one column at a time. GetFieldNames also
 * reloads the file and adds the worksheet's column names to the base field names.
 */
using ExcelDataReader;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Server.DataProviders;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using System.Data;

namespace Mitevan.CredentialProvisioning.Server.Services
{
    public class ExcelDataProviderExecutionService(
        ExcelDataProvider provider,
        ICredentialService credService,
        string rootPath,
        ILogger logger
    ) : CredentialDataProviderExecutionService<ExcelDataProvider>(provider, credService, logger)
    {
        private readonly string _rootPath = rootPath;

        public override CredentialDataProviderTracker CreateTracker()
        {
            var tracker = new ExcelDataProviderTracker()
            {
                DataProvider = _provider,
                DataProviderId = _provider.Id
            };

            // The check runs before the post-increment, so the cast below never sees int.MaxValue
            // and the largest index handed out is int.MaxValue - 1.
            if (_provider.LatestIndex == int.MaxValue)
            {
                throw new IndexOutOfRangeException("Latest Index already reached for the credential provider.");
            }

            // Post-increment: if LatestIndex is 5, this tracker gets 5 and the provider moves on
            // to 6 for the next tracker.
            tracker.Index = (int)_provider.LatestIndex++;

            return tracker;
        }

        public override async Task Execute(CredentialDataProviderTracker tracker, bool runDry = false)
        {
            if (tracker is ExcelDataProviderTracker excelTracker)
            {
                SyncParameters(tracker); // Sync the parameters values before filtering the row.

                var dataset = GetDataSet();

                var worksheet = GetWorksheet(dataset);

                if (worksheet != null)
                {
                    // The filter uses DataTable.Select expression syntax, so column names it
                    // references must match the worksheet's columns.
                    var filter = SetParameters(_provider.RowFilter, tracker.Credential);
                    var rows = worksheet.Select(filter);
                    // A set AlwaysRecord overrides the per-tracker index. For example,
                    // AlwaysRecord 0 makes every tracker read the first matching row.
                    var rowIndex = _provider.AlwaysRecord ?? excelTracker.Index;

                    // With 3 matching rows, indices 0 to 2 succeed and index 3 goes to the
                    // not-found branch.
                    if (rows.Length > rowIndex)
                    {
                        // A dry run still checks that the row exists and can still throw, but it
                        // writes no credential values.
                        if (!runDry)
                        {
                            foreach (var c in worksheet.Columns)
                            {
                                var columnName = c?.ToString();
                                if (!string.IsNullOrEmpty(columnName))
                                {
                                    // Each column with a non-empty name is copied under that name,
                                    // so the credential fields mirror the worksheet headers.
                                    await SetToCredentialValues(tracker, columnName, rows[rowIndex][columnName]);
                                }
                            }
                        }
                    }
                    else
                    {
                        var message = $"The expected row wasn't found (index: {rowIndex}).";
                        _logger.LogInformation(message);
                        if (_provider.FailIfNoDataRetrieved)
                        {
                            throw new Exception(message);
                        }
                    }
                }
                else
                {
                    throw new Exception("Missing data/worksheet.");
                }

                dataset?.Dispose();
            }
        }

        /// <summary>
        /// Returns null when there is no dataset, when the document has no tables or when the named
        /// worksheet is absent. An empty Worksheet setting selects the first table.
        /// </summary>
        private DataTable? GetWorksheet(DataSet? dataset)
        {
            DataTable? table = null;

            if (dataset != null)
            {
                if (dataset.Tables.Count > 0)
                {
                    if (string.IsNullOrEmpty(_provider.Worksheet))
                    {
                        table = dataset.Tables[0];
                    }
                    else
                    {
                        table = dataset.Tables[_provider.Worksheet];
                    }

                    if (table == null)
                    {
                        _logger.LogError("Cannot found the expected worksheet on the document.");
                    }
                }
                else
                {
                    _logger.LogError("No worksheet on the document.");
                }
            }

            return table;
        }

        private DataSet? GetDataSet()
        {
            DataSet? dataset = null;

            // Without a configured file, Execute later throws "Missing data/worksheet.", and
            // GetFieldNames returns only the base field names.
            if (!string.IsNullOrEmpty(_provider.File))
            {
                string path = !string.IsNullOrEmpty(_rootPath)
                    ? Path.Combine(_rootPath, _provider.File)
                    : _provider.File;

                if (File.Exists(path))
                {
                    using var stream = File.OpenRead(path);

                    IExcelDataReader? reader;

                    // The extension check ignores case. Files ending in .csv use the CSV reader,
                    // and every other file goes to the general reader factory.
                    if (Path.GetExtension(path).ToLower() == ".csv")
                    {
                        reader = ExcelReaderFactory.CreateCsvReader(stream, null);
                    }
                    else
                    {
                        reader = ExcelReaderFactory.CreateReader(stream, null);
                    }

                    // When IsFirstRowAsColumnNames is true, the first row supplies the column
                    // names and is not returned as data. This changes both RowFilter references
                    // and the names of the credential fields.
                    dataset = reader.AsDataSet(new ExcelDataSetConfiguration()
                    {
                        ConfigureDataTable = (_) => new ExcelDataTableConfiguration() { UseHeaderRow = _provider.IsFirstRowAsColumnNames }
                    });
                    reader.Dispose();
                }
                else
                {
                    _logger.LogError("Excel file `{0}` cannot be found.", path);
                }
            }
            else
            {
                _logger.LogWarning("No Excel file configured, skipping execution.");
            }

            return dataset;
        }

        public override async Task<string[]> GetFieldNames()
        {
            // Base names come first and column names follow. Duplicates are not removed.
            var list = new List<string>(await base.GetFieldNames());

            var dataset = GetDataSet();

            var worksheet = GetWorksheet(dataset);
            if (worksheet != null)
            {
                foreach (var c in worksheet.Columns)
                {
                    var name = c?.ToString();
                    if (!string.IsNullOrEmpty(name))
                    {
                        list.Add(name);
                    }
                }
            }

            dataset?.Dispose();

            return [.. list];
        }
    }
}
