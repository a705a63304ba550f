/// <summary>
/// Holds a single shared ICorThreadPool instance, a CorRuntimeHost created once.
/// </summary>
public class CLRThreadPool
{
	public static ICorThreadPool Controller { get { return thePool; } }

	private static ICorThreadPool thePool = new CorRuntimeHost();
}
