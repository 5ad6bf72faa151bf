using Microsoft.VisualBasic.ApplicationServices;

namespace sp40_mlt_completo.My
{
	/// <summary>
	/// The part of Visual Basic's generated My namespace that the library reads: its own
	/// assembly's information.
	/// </summary>
	internal static class MyProject
	{
		internal static readonly MyApplication Application = new MyApplication();

		internal sealed class MyApplication
		{
			public AssemblyInfo Info
			{
				get { return new AssemblyInfo(typeof(MyProject).Assembly); }
			}
		}
	}
}
