using System;
using System.Collections.Generic;

namespace lordeBex.Core
{
	/// <summary>
	/// The game's environment variables, set on the launcher's own process so that a game started
	/// through the shell inherits them.
	/// </summary>
	public static class GameEnvironment
	{
		public static void ApplyToCurrentProcess(IDictionary<string, string> environment)
		{
			foreach (var variable in environment)
				Environment.SetEnvironmentVariable(variable.Key, variable.Value);
		}
	}
}
