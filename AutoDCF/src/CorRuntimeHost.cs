/*
 * The thread-pool limit that CLRThreadPool hands out: the original used the COM runtime host
 * (mscoree ICorThreadPool), which Mono lacks; this is the same two calls over
 * System.Threading.ThreadPool.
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
