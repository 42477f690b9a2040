/// <summary>
/// Four named jump stages; None, listed first, is the default value zero.
/// </summary>
public enum JumpState
{
	None,
	TakeOff,
	MidAir,
	Landing,
}
