// Stand-in of the device: starts the app's MainLauncher activity with its files under --data DIR, then reads one
// command a line from standard input, acts as the user and prints the screen once the app is idle.
// dotnet run --project stubs/Device -- --data DIR
using Android.Stub;

namespace Device;

public static class Device
{
	public static int Main(string[] args)
	{
		// the app may end the process (System.Environment.Exit): what it showed last is printed all the same
		AppDomain.CurrentDomain.ProcessExit += (_, _) => Console.Write(string.Concat(Host.TakeMessages().Select(m => m + "\n")));
		var dataIndex = Array.IndexOf(args, "--data");
		Host.Start(dataIndex >= 0 ? args[dataIndex + 1] : Path.Combine(Path.GetTempPath(), "JalbeLia"));
		Console.Write(Host.Screen());
		while (Console.ReadLine() is { } line)
		{
			if (string.IsNullOrWhiteSpace(line)) continue;
			Console.WriteLine($"> {line}");
			try
			{
				Console.Write(Run(line));
			}
			catch (Exception ex) when (ex is ArgumentException or InvalidOperationException or FormatException)
			{
				Console.WriteLine($"! {ex.Message}");
			}
		}
		return 0;
	}

	// one command, then the screen
	public static string Run(string command)
	{
		var words = command.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
		string Arg(int i) => words.Length > i ? words[i] : throw new ArgumentException($"{words[0]}: an argument is missing");
		switch (words[0])
		{
			case "screen": break;
			case "tap": Host.Tap(Arg(1)); break;
			case "type": Host.Type(Arg(1), words.Length > 2 ? words[2] : ""); break;
			case "select": Host.Select(Arg(1), int.Parse(Arg(2))); break;
			case "seek": Host.Seek(Arg(1), int.Parse(Arg(2))); break;
			case "item": Host.ClickItem(Arg(1), int.Parse(Arg(2))); break;
			case "menu": Host.Menu(Arg(1)); break;
			case "up": Host.Up(); break;
			case "dialog": Host.PressDialogButton(Arg(1) == "positive" ? true : Arg(1) == "negative" ? false : throw new ArgumentException("dialog positive|negative")); break;
			case "back": Host.Back(); break;
			case "wait": Host.Wait(double.Parse(Arg(1), System.Globalization.CultureInfo.InvariantCulture)); break;
			default: throw new ArgumentException($"unknown command {words[0]}");
		}
		return Host.Screen();
	}
}
