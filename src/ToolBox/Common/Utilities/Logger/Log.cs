/*
 * Filters messages by LogLevel and formats them with string.Format. Each kept line is sent to
 * Unity's LogError, LogWarning or Log, depending on its level.
 */
using System;

namespace GaltaRio.ToolBox.Common.Utilities
{
	public enum LogType
	{
		INFO,
		DEBUG,
		WARNING,
		ERROR
	}
}

namespace GaltaRio.ToolBox.Common.Utilities.Logger
{
	/// <summary>
	/// _write compares levels by their order here, from VERBOSE lowest to NONE highest. No method
	/// writes at NONE, so setting NONE silences every call.
	/// </summary>
	public enum LogLevel
	{
		VERBOSE,
		DEBUG,
		INFO,
		WARNING,
		ERROR,
		NONE
	}

	/// <summary>
	/// Writes formatted lines to the engine's log at or above the current level.
	/// </summary>
	public static class Log
	{
		/// <summary>
		/// With INFO as the start value, Debug lines are dropped until setLogLevel lowers the
		/// level.
		/// </summary>
		private static LogLevel _level = LogLevel.INFO;

		public static void setLogLevel(LogLevel aLevel)
		{
			_level = aLevel;
		}

		/// <summary>
		/// Lines are never buffered, so every mode writes them at once.
		/// </summary>
		public static void enableImmediateMode(bool aEnable)
		{
		}

		public static void Debug(string aFormat, params object[] aArgs)
		{
			_write(LogLevel.DEBUG, aFormat, aArgs);
		}

		public static void Info(string aFormat, params object[] aArgs)
		{
			_write(LogLevel.INFO, aFormat, aArgs);
		}

		public static void Warning(string aFormat, params object[] aArgs)
		{
			_write(LogLevel.WARNING, aFormat, aArgs);
		}

		public static void Error(string aFormat, params object[] aArgs)
		{
			_write(LogLevel.ERROR, aFormat, aArgs);
		}

		private static void _write(LogLevel aLevel, string aFormat, object[] aArgs)
		{
			// For example, at level WARNING the INFO and DEBUG messages are dropped.
			if(aLevel < _level)
			{
				return;
			}

			string text = aFormat;
			// A message without arguments is written as it is, so braces in it do not throw.
			if(aArgs != null && aArgs.Length > 0)
			{
				try
				{
					text = string.Format(aFormat, aArgs);
				}
				catch(FormatException)
				{
					// A format that does not fit its arguments, e.g. "{2}" with one argument,
					// gives the format followed by the arguments, joined by commas.
					text = aFormat + " " + string.Join(", ", aArgs);
				}
			}

			// Each line begins with the level's name, e.g. "DEBUG: ".
			text = aLevel + ": " + text;
			if(aLevel == LogLevel.ERROR)
			{
				UnityEngine.Debug.LogError(text);
			}
			else if(aLevel == LogLevel.WARNING)
			{
				UnityEngine.Debug.LogWarning(text);
			}
			else
			{
				UnityEngine.Debug.Log(text);
			}
		}
	}
}
