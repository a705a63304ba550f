/*
 * Stands in for the COM runtime host (mscoree's CorRuntimeHost and its ICorThreadPool) that
 * CLRThreadPool hands out: the same two calls over System.Threading.ThreadPool.
 */
using System.Threading;

public interface ICorThreadPool
{
	void GetMaxThreads(out uint maxWorkerThreads, out uint maxIOThreads);
	void SetMaxThreads(uint maxWorkerThreads, uint maxIOThreads);
}

public class CorRuntimeHost : ICorThreadPool
{
	public void GetMaxThreads(out uint maxWorkerThreads, out uint maxIOThreads)
	{
		int worker, io;
		ThreadPool.GetMaxThreads(out worker, out io);
		maxWorkerThreads = (uint)worker;
		maxIOThreads = (uint)io;
	}

	public void SetMaxThreads(uint maxWorkerThreads, uint maxIOThreads)
	{
		ThreadPool.SetMaxThreads((int)maxWorkerThreads, (int)maxIOThreads);
	}
}
