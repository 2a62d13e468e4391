namespace lordeBex.Core
{
	public static class GameExecutable
	{
		/// <summary>
		/// Older file names an install may hold instead of iw4mp.exe or iw4sp.exe.
		/// </summary>
		public static string[] LegacyNames(GameExeKind kind)
		{
			return kind == GameExeKind.Multiplayer
				? new[] { "iw4mp_ceg.exe" }
				: new[] { "iw4sp_ceg.exe" };
		}
	}
}
