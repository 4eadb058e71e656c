namespace Powers
{
	public abstract class Node
	{
		protected bool _finished;
		protected ReturnState _finalState;
		protected ReturnState _currentState;

		public abstract Node Clone();

		public abstract ReturnState Tick(Context c);

		public virtual void ProcessEvent(string evt, Context ctx) {}

		public virtual void Reset()
		{
			_finished = false;
			_finalState = ReturnState.Unvisited;
			_currentState = ReturnState.Unvisited;
		}

		public virtual string GetDebugString()
		{
			return GetType().Name;
		}

		public bool IsRunning()
		{
			return !_finished && _currentState == ReturnState.Running;
		}

		protected ReturnState SetFinalState(ReturnState state)
		{
			_finished = true;
			_finalState = state;
			_currentState = state;
			return state;
		}

		protected ReturnState SetCurrentState(ReturnState state)
		{
			_currentState = state;
			return state;
		}
	}
}
