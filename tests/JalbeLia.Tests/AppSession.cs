using System.Net;
using System.Net.Sockets;
using Android.Stub;
using SurveyApi;

namespace JalbeLia.Tests;

// The app as a user meets it: the survey server replacement on a loopback port with a copy of its data folder, the
// app started on the device with its files in a fresh temporary folder; Run takes the device's commands and gives the screen.
public class AppSession : IDisposable
{
    /// <summary>
    /// The trailing slash lets the folder properties below be built by plain string addition, and
    /// the GUID keeps each session's files apart from every other session's.
    /// </summary>
    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "JalbeLiaTests", Guid.NewGuid().ToString("N")) + "/";
    public string DataFolder => Folder + "data/";
    public string AppFolder => Folder + "app/";
    public SurveyServer Server { get; private set; }

    public AppSession()
    {
        // Tests rewrite surveys.json, version.json and about.json, so each session works on its
        // own copy and the default data folder is never changed.
        foreach (var file in Directory.GetFiles(SurveyServer.DefaultDataFolder, "*", SearchOption.AllDirectories))
        {
            var copy = DataFolder + Path.GetRelativePath(SurveyServer.DefaultDataFolder, file);
            Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
            File.Copy(file, copy);
        }
        // Port 0 lets the OS choose a free port, and BaseUrl reports the port actually bound.
        Server = SurveyServer.Start("http://127.0.0.1:0", DataFolder);
        // Set before the app starts; StopApi and StopServer replace these values while the app
        // keeps running.
        Environment.SetEnvironmentVariable("JALBELIA_API_URL", Server.BaseUrl);
        Environment.SetEnvironmentVariable("JALBELIA_CHECK_URL", Server.BaseUrl);
    }

    // starts (or restarts) the app on the device and gives the first screen
    public string Start()
    {
        Host.Start(AppFolder);
        return Host.Screen();
    }

    public string Run(string command) => global::Device.Device.Run(command);

    public string Run(params string[] commands) => commands.Select(Run).ToList().Last(); // ToList: Last alone would run only the last command

    // past the first screen's update prompt, logged in as anna
    public string LogIn(string user = "anna", string password = "anna123")
    {
        Start();
        // The prompt only shows when the server offers a version the app has not been told to
        // ignore.
        if (Host.FindView("updateAppSkipButton") != null) Run("tap updateAppSkipButton");
        return Run($"type editText_username_loginActivity {user}", $"type editText_password_loginActivity {password}", "tap button_login_loginActivity");
    }

    // the server gone: the API URL and the check URL point at loopback ports nothing listens on
    public void StopServer()
    {
        Server.Dispose();
        Environment.SetEnvironmentVariable("JALBELIA_API_URL", DeadUrl());
        Environment.SetEnvironmentVariable("JALBELIA_CHECK_URL", DeadUrl());
    }

    // the API gone, the connectivity check still answering
    public void StopApi() => Environment.SetEnvironmentVariable("JALBELIA_API_URL", DeadUrl());

    // a loopback URL nothing listens on
    public static string DeadUrl()
    {
        // Binding port 0 and stopping at once yields a port that was free a moment ago and now has
        // no listener.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"http://127.0.0.1:{port}/";
    }

    public void Dispose()
    {
        Server.Dispose();
        // Null deletes the variables, so a later session in this process starts without stale
        // URLs.
        Environment.SetEnvironmentVariable("JALBELIA_API_URL", null);
        Environment.SetEnvironmentVariable("JALBELIA_CHECK_URL", null);
        // A file still held open leaves the folder behind instead of failing the test.
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
