// Stand-in for Cysharp.Threading.Tasks (UniTask): UniTask, UniTask<T> and UniTaskVoid with async method builders over Task.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
	[AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
	public readonly partial struct UniTask
	{
		private readonly Task m_Task;

		public UniTask(Task task)
		{
			m_Task = task;
		}

		public static UniTask CompletedTask => default;

		public TaskAwaiter GetAwaiter() => (m_Task ?? Task.CompletedTask).GetAwaiter();

		/// <summary>Stand-in: there is no player loop to wait for, so the yield completes at once.</summary>
		public static UniTask Yield() => default;

		public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(Task.FromResult(value));

		public void Forget()
		{
		}
	}

	[AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
	public readonly partial struct UniTask<T>
	{
		private readonly Task<T> m_Task;

		public UniTask(Task<T> task)
		{
			m_Task = task;
		}

		public UniTask(T result)
		{
			m_Task = Task.FromResult(result);
		}

		public TaskAwaiter<T> GetAwaiter() => (m_Task ?? Task.FromResult(default(T))).GetAwaiter();

		public void Forget()
		{
		}
	}

	[AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
	public readonly partial struct UniTaskVoid
	{
		public void Forget()
		{
		}
	}

	public struct AsyncUniTaskMethodBuilder
	{
		private AsyncTaskMethodBuilder m_Builder;

		public static AsyncUniTaskMethodBuilder Create() => new AsyncUniTaskMethodBuilder { m_Builder = AsyncTaskMethodBuilder.Create() };

		public UniTask Task => new UniTask(m_Builder.Task);

		public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => m_Builder.Start(ref stateMachine);

		public void SetStateMachine(IAsyncStateMachine stateMachine) => m_Builder.SetStateMachine(stateMachine);

		public void SetResult() => m_Builder.SetResult();

		public void SetException(Exception exception) => m_Builder.SetException(exception);

		public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => m_Builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

		public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => m_Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
	}

	public struct AsyncUniTaskMethodBuilder<T>
	{
		private AsyncTaskMethodBuilder<T> m_Builder;

		public static AsyncUniTaskMethodBuilder<T> Create() => new AsyncUniTaskMethodBuilder<T> { m_Builder = AsyncTaskMethodBuilder<T>.Create() };

		public UniTask<T> Task => new UniTask<T>(m_Builder.Task);

		public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => m_Builder.Start(ref stateMachine);

		public void SetStateMachine(IAsyncStateMachine stateMachine) => m_Builder.SetStateMachine(stateMachine);

		public void SetResult(T result) => m_Builder.SetResult(result);

		public void SetException(Exception exception) => m_Builder.SetException(exception);

		public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => m_Builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

		public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => m_Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
	}

	/// <summary>Fire and forget: an exception the method lets out is only written to the console.</summary>
	public struct AsyncUniTaskVoidMethodBuilder
	{
		private AsyncTaskMethodBuilder m_Builder;

		public static AsyncUniTaskVoidMethodBuilder Create() => new AsyncUniTaskVoidMethodBuilder { m_Builder = AsyncTaskMethodBuilder.Create() };

		public UniTaskVoid Task => default;

		public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => m_Builder.Start(ref stateMachine);

		public void SetStateMachine(IAsyncStateMachine stateMachine) => m_Builder.SetStateMachine(stateMachine);

		public void SetResult() => m_Builder.SetResult();

		public void SetException(Exception exception)
		{
			Console.Out.WriteLine(exception);
			m_Builder.SetException(exception);
		}

		public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => m_Builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

		public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
			where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => m_Builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
	}
}
