namespace Powers
{
	public abstract class DecoratorNode : Node
	{
		public Node Child;

		public override void ProcessEvent(string evt, Context ctx)
		{
			Child.ProcessEvent(evt, ctx);
		}

		public override void Reset()
		{
			base.Reset();
			ResetChild();
		}

		// a child in the middle of its run is let finish before the decorator ends
		protected bool MustRunChild()
		{
			return Child.IsRunning();
		}

		protected void ResetChild()
		{
			Child.Reset();
		}
	}
}
