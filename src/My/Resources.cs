using System.IO;

namespace PLoader.My.Resources
{
	// The project's resources, embedded in the program under their names.
	static class Resources
	{
		// The firmware image, Resources\main.bin, read once.
		internal static readonly byte[] main = read("main");

		private static byte[] read(string name)
		{
			MemoryStream ms = new MemoryStream();
			typeof(Resources).Assembly.GetManifestResourceStream(name).CopyTo(ms);
			return ms.ToArray();
		}
	}
}
