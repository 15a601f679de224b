using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The developer console's command registry: commands register a name and a handler (with or
/// without an argument string); a typed line "name args" runs the matching handler.
/// </summary>
public static class ConsoleCommandManager
{
	private class ConsoleCommand
	{
		public string Name;
		public Action<string> Handler;
	}

	// Names are matched without regard to case ("timeScale" and "timescale" are the same command).
	private static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>(StringComparer.OrdinalIgnoreCase);

	public static void RegisterConsoleCommand(string name, Action handler, string help)
	{
		if (handler == null)
		{
			return;
		}
		Register(name, args => handler());
	}

	public static void RegisterConsoleCommand(string name, Action<string> handler, string help)
	{
		if (handler == null)
		{
			return;
		}
		Register(name, handler);
	}

	/// <summary>The argument text is converted to T before the handler runs; a conversion failure is reported.</summary>
	public static void RegisterConsoleCommand<T>(string name, Action<T> handler, string help)
	{
		if (handler == null)
		{
			return;
		}
		Register(name, args =>
		{
			T value;
			try
			{
				value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(null, CultureInfo.InvariantCulture, args ?? string.Empty);
			}
			catch (Exception)
			{
				Debug.Log("Console command '" + name + "': cannot read '" + args + "' as " + typeof(T).Name);
				return;
			}
			handler(value);
		});
	}

	/// <summary>A later registration of the same name replaces the earlier one (objects register again after a reload).</summary>
	private static void Register(string name, Action<string> handler)
	{
		if (string.IsNullOrEmpty(name))
		{
			return;
		}
		commands[name.Trim()] = new ConsoleCommand { Name = name.Trim(), Handler = handler };
	}

	/// <summary>
	/// Runs a typed line "name args": the first word names the command, the rest (trimmed) is passed as its
	/// argument string. Returns false, and logs it, for an empty line or an unknown name.
	/// </summary>
	public static bool CallConsoleCommand(string line)
	{
		if (string.IsNullOrEmpty(line) || line.Trim().Length == 0)
		{
			return false;
		}
		string trimmed = line.Trim();
		int space = trimmed.IndexOfAny(new[] { ' ', '\t' });
		string name = space < 0 ? trimmed : trimmed.Substring(0, space);
		string args = space < 0 ? string.Empty : trimmed.Substring(space + 1).Trim();

		ConsoleCommand command;
		if (!commands.TryGetValue(name, out command))
		{
			Debug.Log("Unknown console command: " + name);
			return false;
		}
		try
		{
			command.Handler(args);
		}
		catch (Exception e)
		{
			Debug.LogError("Console command '" + command.Name + "' failed: " + e);
		}
		return true;
	}
}
