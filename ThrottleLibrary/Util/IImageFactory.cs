using System;
using System.Runtime.InteropServices;

namespace ThrottleLibrary.Util
{
	/// <summary>
	/// The imaging library's factory. COM calls go by vtable slot, so CreateImageFromStream keeps
	/// the first slot although nothing calls it.
	/// </summary>
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("327ABDA7-072B-11D3-9D7B-0000F81EF32E")]
	public interface IImageFactory
	{
		[PreserveSig]
		uint CreateImageFromStream(IntPtr stream, out IImage image);

		[PreserveSig]
		uint CreateImageFromFile([MarshalAs(UnmanagedType.LPWStr)] string filename, out IImage image);
	}

	/// <summary>
	/// The system's imaging factory, made once. Where there is none (no COM, as under Mono, whose
	/// runtime aborts on the attempt) factory is null and Factory throws, so callers take their managed way.
	/// </summary>
	public class IImageWrapper
	{
		public static IImageFactory factory = CreateFactory();

		public static IImageFactory Factory
		{
			get
			{
				if (factory == null)
				{
					throw new NotSupportedException("No imaging factory on this system");
				}
				return factory;
			}
		}

		private static IImageFactory CreateFactory()
		{
			if (Type.GetType("Mono.Runtime") != null)
			{
				return null;
			}
			try
			{
				return (IImageFactory)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("327ABDA8-072B-11D3-9D7B-0000F81EF32E")));
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
