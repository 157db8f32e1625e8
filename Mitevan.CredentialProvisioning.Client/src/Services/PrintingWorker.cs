/*
 * Prints card images produced by the server on a named Windows printer. Produce fetches the card
 * layout once per worker and renders a bitmap, then adds it to a static list. When the call is not
 * the latest, it returns Completed without printing. On the latest call, it builds a 300 DPI flow
 * document with one full-page image per collected bitmap and prints it on a dedicated STA thread.
 * Before printing, it sets orientation, borderless output and, for multi-page jobs, duplex. The
 * list is cleared after each print attempt, so front and back sides gathered over several calls
 * come out as one job.
 */
using Mitevan.CredentialProvisioning.Client.Data;
using static Mitevan.CredentialProvisioning.Client.Data.DevicesConfig;
using Mitevan.CredentialProvisioning.Client.Properties;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.CredentialProvisioning.Worker.API;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Mitevan.CredentialProvisioning.Client.Services
{
    public class PrintingWorker : Worker.API.Worker
    {
        protected readonly Microsoft.Extensions.Logging.ILogger _logger;
        protected readonly PrinterConfig _config;

        /// <summary>
        /// Fetched on the first Produce call and reused for later calls; it is fetched again only
        /// while it is still null.
        /// </summary>
        protected LayoutResponse? _layout;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="logger">Logging service</param>
        /// <param name="api">The worker API service</param>
        /// <param name="config">The printer configuration</param>
        public PrintingWorker(Microsoft.Extensions.Logging.ILogger logger, IWorkerAPI api, PrinterConfig config) : base(api)
        {
            _logger = logger;
            _config = config;
        }

        /// <inheritdoc/>
        public override Task Connect() => Task.CompletedTask;

        /// <inheritdoc/>
        public override Task Disconnect() => Task.CompletedTask;

        /// <inheritdoc/>
        public override async Task<ProvisioningState> Produce(string fragmentTemplateId, string queueId, CancellationTokenSource? cancel, bool isLatest = true, Func<Task>? onBeforeCompletion = null)
        {
            ProvisioningState? state = null;

            // Without the printing API, state stays null and the method returns Error.
            if (API is IPrintingWorkerAPI api)
            {
                if (_layout == null)
                {
                    _layout = await api.GetLayout(fragmentTemplateId);
                }


                var result = await api.Render(fragmentTemplateId, queueId);

                if (result != null)
                {
                    _logger?.LogDebug("Bitmap generated, preparing for printing...");

                    var bytes = await result.ReadAsByteArrayAsync();
                    // An empty or null body skips printing but still reaches onBeforeCompletion
                    // and yields Error.
                    if (bytes != null && bytes.Length > 0)
                    {
                        // Generate a flow document with the image
                        _bitmaps.Add(bytes);

                        // Non-latest calls only collect the bitmap; for example, a two-sided card
                        // calls with false for the front and true for the back, and both pages
                        // then print together.
                        if (isLatest)
                        {
                            // WPF document, dialog and layout objects need an STA thread with a
                            // dispatcher, which StartSTATask supplies.
                            state = await StartSTATask<ProvisioningState?>(async () =>
                            {
                                // Create flow document (300 DPI) and printing dialog
                                var doc = new FlowDocument();
                                doc.SetDpi(new DpiScale(300, 300));

                                OnMessageNotified(new Worker.API.ProductionLog()
                                {
                                    Category = Resources.ProdCategoryPrintFragment,
                                    Message = Resources.ProdLogPrintFragmentGenerated,
                                });

                                // The printer name is compared case-insensitively, and the first
                                // matching queue is used.
                                var queue = new PrintServer().GetPrintQueues().FirstOrDefault(p =>
                                    p.Name.ToLower() == _config.PrinterName.ToLower());

                                if (queue != null)
                                {
                                    var dialog = new PrintDialog()
                                    {
                                        PrintQueue = queue,
                                    };

                                    if (_layout != null)
                                    {
                                        // The match is exact and case-sensitive: only "portrait"
                                        // gives Portrait, so "Portrait", null or any other value
                                        // gives Landscape.
                                        dialog.PrintTicket.PageOrientation = _layout.Orientation == "portrait" ? System.Printing.PageOrientation.Portrait : System.Printing.PageOrientation.Landscape;
                                        dialog.PrintTicket.PageBorderless = PageBorderless.Borderless;

                                        // Duplex is only requested when more than one page is
                                        // queued.
                                        if (_bitmaps.Count > 1)
                                        {
                                            try
                                            {
                                                var capabilities = queue.GetPrintCapabilities();
                                                // Portrait cards flip on the short edge and
                                                // landscape cards on the long edge.
                                                var requestedDuplex = _layout.Orientation == "portrait" ? Duplexing.TwoSidedShortEdge : Duplexing.TwoSidedLongEdge;

                                                // A printer that lacks the mode, or whose
                                                // capabilities cannot be read, still prints, but
                                                // single-sided.
                                                if (capabilities?.DuplexingCapability?.Contains(requestedDuplex) == true)
                                                {
                                                    dialog.PrintTicket.Duplexing = requestedDuplex;
                                                }
                                                else
                                                {
                                                    _logger?.LogWarning("Printer `{0}` does not support the requested duplex mode ({1}). Skipping duplex setting.", _config.PrinterName, requestedDuplex);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                _logger?.LogWarning(ex, "Failed to read duplex capabilities for printer `{0}`. Skipping duplex setting.", _config.PrinterName);
                                            }
                                        }

                                    }

                                    // With no padding and no column gap, the page area equals the
                                    // printer's printable area.
                                    doc.PagePadding = new Thickness(0, 0, 0, 0);
                                    doc.ColumnGap = 0;
                                    doc.ColumnWidth = dialog.PrintableAreaWidth;
                                    doc.PageHeight = dialog.PrintableAreaHeight;
                                    doc.PageWidth = dialog.PrintableAreaWidth;

                                    for (int i = 0; i < _bitmaps.Count; i++)
                                    {
                                        var bitmap = new BitmapImage();
                                        bitmap.BeginInit();
                                        // OnLoad decodes the image during EndInit, so the
                                        // MemoryStream is not needed after that.
                                        bitmap.CacheOption = BitmapCacheOption.OnLoad;
                                        bitmap.StreamSource = new MemoryStream(_bitmaps[i]);
                                        bitmap.EndInit();

                                        var image = new System.Windows.Controls.Image() { Source = bitmap };

                                        // Each image is sized to a full page, so each bitmap takes
                                        // its own page, in the order it was added.
                                        image.Width = doc.PageWidth;
                                        image.Height = doc.PageHeight;
                                        doc.Blocks.Add(new BlockUIContainer(image));
                                    }

                                    var viewer = new FlowDocumentScrollViewer()
                                    {
                                        Document = doc,
                                    };
                                    // Mesure is required for the print system to work
                                    viewer.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                                    // The viewer is arranged at an unbounded size so that the
                                    // document lays out before pagination.
                                    viewer.Arrange(new Rect(new System.Windows.Point(0, 0), new System.Windows.Point(Double.MaxValue, Double.MaxValue)));
                                    // This pushes an empty operation through at Loaded priority,
                                    // so queued higher-priority work such as layout runs before
                                    // printing starts.
                                    viewer.Dispatcher.Invoke(DispatcherPriority.Loaded, new Action(() => { }));


                                    // Print
                                    IDocumentPaginatorSource idpSource = doc;
                                    try
                                    {
                                        // This is the job name shown in the print queue.
                                        dialog.PrintDocument(idpSource.DocumentPaginator, "Mitevan Card");
                                    }
                                    finally
                                    {
                                        // Reset
                                        _bitmaps.Clear();
                                    }

                                    // Wait for printing completion
                                    if (_config.WaitForCompletion)
                                    {
                                        // This waits for the spooler queue to drain, and the
                                        // caller's cancellation token can stop the wait.
                                        await CardAutomate.WinSpool.WaitSpoolerEmptyAsync(queue.Name, null, cancel?.Token ?? CancellationToken.None).ConfigureAwait(false);
                                    }

                                    return ProvisioningState.Completed;
                                }
                                else
                                {
                                    _logger?.LogError("Cannot found printer `{0}`.", _config.PrinterName);
                                    OnMessageNotified(new Worker.API.ProductionLog()
                                    {
                                        Level = "error",
                                        Category = Resources.ProdCategoryPrintFragment,
                                        Message = string.Format(Resources.ProdLogPrinterNotFound, _config.PrinterName),
                                    });

                                    // This drops the bitmap added by this call, so a retry does
                                    // not print it twice; earlier collected bitmaps are kept.
                                    _bitmaps.RemoveAt(_bitmaps.Count - 1);
                                    return null;
                                }
                            });
                        }
                        else
                        {
                            state = ProvisioningState.Completed;
                        }
                    }
                    else
                    {
                        _logger?.LogError("Cannot decode the bitmap.");
                    }
                }
                else
                {
                    _logger?.LogError("Bitmap rendering request returned no data.");
                }
            }
            else
            {
                _logger?.LogError("API instance doesn't match IPrintingWorkerAPI");
            }


            // This runs on every path, including errors, before the final state is returned.
            if (onBeforeCompletion != null)
            {
                await onBeforeCompletion();
            }

            return state ?? ProvisioningState.Error;
        }

        /// <summary>
        /// Runs an async function on a new STA thread that has its own dispatcher and returns its
        /// result through a TaskCompletionSource. The thread blocks on the function's task, then
        /// queues a background-priority shutdown and runs the dispatcher until that shutdown is
        /// processed.
        /// </summary>
        public static Task<T> StartSTATask<T>(Func<Task<T>> func)
        {
            var tcs = new TaskCompletionSource<T>();

            var thread = new Thread(() => {
                try {
                    SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher));
                    // The thread blocks here until the whole async function, including its awaits,
                    // has finished.
                    var result = func().GetAwaiter().GetResult();
                    tcs.SetResult(result);

                    Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => Dispatcher.CurrentDispatcher.InvokeShutdown()));
                    Dispatcher.Run();
                }
                catch (Exception ex) {
                    // A failure from the function faults the returned task, and the dispatcher is
                    // shut down without letting a shutdown error escape.
                    tcs.SetException(ex);
                    try { Dispatcher.CurrentDispatcher.InvokeShutdown(); } catch { }
                }
            });

            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            return tcs.Task;
        }

        /// <summary>
        /// This is static, so pending bitmaps are shared by every PrintingWorker instance, and the
        /// STA print thread reads and clears them.
        /// </summary>
        protected static IList<byte[]> _bitmaps = new List<byte[]>();
    }
}
