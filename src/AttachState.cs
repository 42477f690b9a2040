/// <summary>
/// Four named attachment stages; None, listed first, is the default value zero.
/// </summary>
public enum AttachState
{
	None,
	Aligning,
	AligningAndMoving,
	Moving,
}
