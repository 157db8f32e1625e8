/*
 * Launches every .exe found under a "Processes" folder next to the running assembly, subfolders
 * included, in minimized windows. The started processes are kept so that Stop can end them.
 * Nothing starts when the folder is missing.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Mitevan.CredentialProvisioning.Client.Services;

public class ExtProcesses
{
    public void Start()
    {
        var exepath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        if (!string.IsNullOrEmpty(exepath))
        {
            var processesDirectory = Path.Combine(exepath, "Processes");
            if (Directory.Exists(processesDirectory))
            {
                var runnableFiles = Directory.GetFiles(processesDirectory, "*.exe", SearchOption.AllDirectories);
                foreach(var file in runnableFiles)
                {
                    // Process.Start can return null when no new process is created; such a result
                    // is not tracked.
                    var process = Process.Start(new ProcessStartInfo(file) { WindowStyle = ProcessWindowStyle.Minimized });
                    if (process != null)
                    {
                        _processes.Add(process);
                    }
                }
            }
        }
    }

    public void Stop()
    {
        foreach(var process in _processes)
        {
            // A process can exit between this check and Kill, which then throws. Errors are
            // swallowed so the remaining processes are still stopped.
            if (!process.HasExited)
            {
                try
                {
                    process.Kill();
                }
                catch
                {
                }
            }                    
        }
        // The list is emptied, so a later Start tracks only the processes it launches itself.
        _processes.Clear();
    }

    private IList<Process> _processes = new List<Process>();
}
