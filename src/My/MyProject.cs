using Microsoft.VisualBasic.Devices;

namespace PLoader.My
{
	// Visual Basic's My: My.Computer is the runtime's Computer.
	static class MyProject
	{
		internal static readonly Computer Computer = new Computer();
	}
}
