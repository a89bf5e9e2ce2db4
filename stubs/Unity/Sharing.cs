// Stand-in for the NativeShare and UniClipboard plugins: they print what they would share or copy to
// standard output and keep the last one.
using System;

public class NativeShare
{
	public static readonly NativeShare Instance = new NativeShare();
	/// <summary>The last share, as "subject | text".</summary>
	public static string LastShared;

	public void Share(string text, string subject, string chooserTitle, string path)
	{
		LastShared = subject + " | " + text;
		Console.WriteLine("[share] " + LastShared);
	}
}

public static class UniClipboard
{
	private static string s_Text = "";
	public static void SetText(string text)
	{
		s_Text = text ?? "";
		Console.WriteLine("[copy] " + s_Text);
	}
	public static string GetText() { return s_Text; }
}
