/*
 * Appends timestamped lines to the log file named in PathsResources, and returns the file's whole
 * text while emptying it. Both do nothing when the path is unset, and both ignore I/O errors.
 */
using JalbeLia.Data.Classes;
using Android.App;

namespace JalbeLia.Droid.JalbeLiaLogFile;

public static class JalbeLiaLogFile
{
	public static async void SaveToJalbeLiaLogFile(string text)
	{
		if (PathsResources.JalbeLiaLogFilePath != null)
		{
			
			try
			{
				await using var outputStreamWriter = new StreamWriter(PathsResources.JalbeLiaLogFilePath,true);                                                  
				await outputStreamWriter.WriteLineAsync($"{text}  ## Time is ##  {Data.Classes.DateTime.GetCompleteDate()}{System.Environment.NewLine}");
			}
			catch
			{
			}
		}
	}
	
	public static string GetJalbeLiaLogFileText()
	{
		var text = "";
		if (PathsResources.JalbeLiaLogFilePath != null)
		{
			try
			{ 
				using (StreamReader sr =  new StreamReader(PathsResources.JalbeLiaLogFilePath))
				{
					text = sr.ReadToEnd();
				}
				// Opening without append truncates the file, so each read returns only the entries
				// written since the previous read.
				using (StreamWriter sr = new StreamWriter(PathsResources.JalbeLiaLogFilePath)) 
				{
					sr.Write(String.Empty);
				}
			}
			catch
			{
			}	
		}
		return text;
	}
}
