/*
 * Checks the server for a newer Windows build, and if one exists and the user agrees, downloads it
 * beside the running program and starts it. CheckForUpdate drives everything: getUpdateJson stores
 * the server response in a field, and isUpdateAvailable and downloadFile then read it.
 * isUpdateAvailable also sets the version field that is later pushed to the bound property. The
 * download streams the file while updating three progress properties shown in the updater window,
 * whose data context is this view model. A declined prompt, like a finished download, shuts the
 * application down.
 */
using BrinoLia.UI.Tools;
using BrinoLia.UI.Services;
using BrinoLia.UI.Windows;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;


namespace BrinoLia.UI.ViewModels;

public class UpdaterViewModel : BaseModel
{
    private readonly Connection connection;
    private IServiceProvider serviceProvider;
    private UpdateResponse updateResponse;
    /// <summary>
    /// The program's base directory, where the installer is saved.
    /// </summary>
    private readonly string path;
    /// <summary>
    /// Full path of the installer: the base directory plus the file name taken from the download
    /// link.
    /// </summary>
    private string downloadedPath;

    #region Binding Properties
    private double progressBarValue;
    public double ProgressBarValue
    {
        get { return progressBarValue; }
        set
        {
            progressBarValue = value;
            OnPropertyChanged(nameof(ProgressBarValue));
        }
    }

    private double maxDownloadValue;

    public double MaxDownloadValue
    {
        get { return maxDownloadValue; }
        set
        {
            maxDownloadValue = value;
            OnPropertyChanged(nameof(MaxDownloadValue));
        }
    }
    private double currentDownloadValue;

    public double CurrentDownloadValue
    {
        get { return currentDownloadValue; }
        set
        {
            currentDownloadValue = value;
            OnPropertyChanged(nameof(CurrentDownloadValue));
        }
    }
    private string fileName;

    public string FileName
    {
        get { return fileName; }
        set
        {
            fileName = value;
            OnPropertyChanged(nameof(FileName));
        }
    }
    private string appVersion;

    public string AppVersion
    {
        get { return appVersion; }
        set
        {
            appVersion = value;
            OnPropertyChanged(nameof(AppVersion));
        }
    }

    #endregion

    public UpdaterViewModel(Connection connection , IServiceProvider serviceProvider)
    {
        this.connection = connection;
        this.serviceProvider = serviceProvider;
        path = AppDomain.CurrentDomain.BaseDirectory;
    }
    public async Task CheckForUpdate()
    {
        // The response must be stored first, because isUpdateAvailable and the lines below all
        // read updateResponse.
        await getUpdateJson();
        var result = await isUpdateAvailable();
        // The file name is the last segment of the link. Any leftover file of that name is deleted
        // before the version result is acted on, so it is removed even when no update is due.
        FileName = Path.GetFileName(updateResponse.result.windows.link);
        downloadedPath = Path.Combine(path, fileName);
        if (File.Exists(downloadedPath))
        {
            File.Delete(downloadedPath);
        }
        if (!result)
        {
            return;
        }
        // Shows a yes/no prompt; any answer other than Yes shuts the application down.
        if (BrinoLiaMessageBox.Show("نسخه جدید برای بروز رسانی وجود دارد. آیا میخواهید بروز رسانی کنید؟", "هشدار", MessageBoxButton.YesNo, true) != MessageBoxResult.Yes)
        {
            Application.Current.Shutdown();
            return;
        }
        var updaterWindow = serviceProvider.GetRequiredService<UpdaterWindow>();
        // The window is owned by the first open MainWindow, or has no owner when none is open.
        updaterWindow.Owner = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
        updaterWindow.DataContext = this;
        updaterWindow.Show();
        // The field was set by isUpdateAvailable; assigning it through the property raises the
        // change notice, so the window shows the new version.
        AppVersion = appVersion;
        var tryDownloadFile = await downloadFile();
        if (!tryDownloadFile)
            return;
        // A download that reported success can still be missing here; that case is logged and the
        // application keeps running.
        if (!File.Exists(downloadedPath))
        {
            RadarLogger.GetInstance().Logger.Error("Downloaded File is Deleted By Windows!");
            return;
        }
        // Starts the downloaded file, then shuts the application down.
        Process.Start(downloadedPath);
        Application.Current.Shutdown();
    }

    private async Task<bool> downloadFile()
    {
        try
        {
            // Reading only the headers first lets the body be streamed in chunks instead of being
            // buffered whole.
            using (var response = await RadarHttpClient.GetInstance().Client.GetAsync(updateResponse.result.windows.link, HttpCompletionOption.ResponseHeadersRead))
            {
                // A non-success status throws and ends in the catch, which returns false.
                response.EnsureSuccessStatusCode();

                long contentLength = response.Content.Headers.ContentLength ?? 0;
                long totalBytesRead = 0;

                // FileMode.Create truncates any existing file at the path.
                using (var fileStream = new FileStream(downloadedPath, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var stream = await response.Content.ReadAsStreamAsync())
                {
                    byte[] buffer = new byte[4096];
                    int bytesRead;

                    while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await fileStream.WriteAsync(buffer, 0, bytesRead);
                        totalBytesRead += bytesRead;

                        // Without a Content-Length the length is 0 and no share can be shown.
                        if (contentLength > 0)
                        {
                            // For example, with a Content-Length of 2,097,152 bytes and 1,048,576
                            // bytes read, progress is 50 and the two sizes are 2 and 1 megabytes,
                            // rounded to two places.
                            ProgressBarValue = (totalBytesRead / (double)contentLength) * 100;
                            MaxDownloadValue = Math.Round((contentLength / Math.Pow(1024, 2)), 2);
                            CurrentDownloadValue = Math.Round((totalBytesRead / Math.Pow(1024, 2)), 2);
                        }
                    }
                }
                return true;
            }
        }
        catch (Exception ex)
        {
            RadarLogger.GetInstance().Logger.Error(ex.Message);
            return false;
        }
    }
    private async Task<UpdateResponse> getUpdateJson()
    {
        // Stores the response in the field that the other methods read.
        var response = await connection?.RadarRouting.GetUpdateResponse();
        updateResponse = response;
        return response;
    }
    private async Task<bool> isUpdateAvailable()
    {
        try
        {
            var assembly = Assembly.GetExecutingAssembly();
            var assemblyName = assembly.GetName();
            var version = assemblyName.Version;
            var apiVersion = await convertStringToVersion(updateResponse.result.windows.currentversion);
            if (apiVersion.CompareTo(version) <= 0)
            {
                return false;
            }
            appVersion = apiVersion.ToString();
            return true;
        }
        catch (Exception ex)
        {
            RadarLogger.GetInstance().Logger.Error(ex.Message);
            return false;
        }
    }
    /// <summary>
    /// Returns an already completed Task; a parse failure is logged and replaced with 1.0.0.0.
    /// </summary>
    private Task<Version> convertStringToVersion(string data)
    {
        try
        {
            return Task.FromResult(Version.Parse(data));
        }
        catch (Exception ex)
        {
            RadarLogger.GetInstance().Logger.Error(ex.Message);
            return Task.FromResult(Version.Parse("1.0.0.0"));
        }
    }
}
