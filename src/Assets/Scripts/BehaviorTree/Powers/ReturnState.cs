namespace Powers
{
	public enum ReturnState
	{
		Unvisited,
		Running,
		Success,
		Failure
	}
}
