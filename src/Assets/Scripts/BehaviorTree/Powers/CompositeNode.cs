using System.Collections.Generic;

namespace Powers
{
	public abstract class CompositeNode : Node
	{
		public List<Node> Children = new List<Node>();

		public override void ProcessEvent(string evt, Context ctx)
		{
			foreach (var child in Children) child.ProcessEvent(evt, ctx);
		}

		public override void Reset()
		{
			base.Reset();
			foreach (var child in Children) child.Reset();
		}
	}
}
