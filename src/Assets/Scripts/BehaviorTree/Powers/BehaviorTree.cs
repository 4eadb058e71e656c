using System.Collections.Generic;
using Alsatix.Monocles;

namespace Powers
{
	public class BehaviorTree : ICatalogEntry, IModResource
	{
		public string name;
		public string source;
		public Node Root;

		public string GetName()
		{
			return name;
		}

		public string GetModFile()
		{
			return source;
		}

		public bool Validate(List<ValidationError> errors)
		{
			bool isValid = true;
			if (string.IsNullOrEmpty(name))
			{
				isValid = false;
				errors.Add(new ValidationError(this, "Missing/invalid name"));
			}
			return ValidateNode(Root, "Root", errors) && isValid;
		}

		private bool ValidateNode(Node node, string where, List<ValidationError> errors)
		{
			if (node == null)
			{
				errors.Add(new ValidationError(this, "Missing node: " + where));
				return false;
			}
			var decorator = node as DecoratorNode;
			if (decorator != null) return ValidateNode(decorator.Child, node.GetType().Name + ".Child", errors);

			var composite = node as CompositeNode;
			if (composite == null) return true;
			bool isValid = composite.Children.Count > 0;
			if (!isValid) errors.Add(new ValidationError(this, node.GetType().Name + " has no Children"));
			for (int i = 0; i < composite.Children.Count; i++)
			{
				isValid &= ValidateNode(composite.Children[i], node.GetType().Name + ".Children[" + i + "]", errors);
			}
			return isValid;
		}
	}
}
