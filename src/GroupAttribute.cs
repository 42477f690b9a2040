using System;

/// <summary>
/// Groups inspector fields under a heading, e.g. [Group("Move Settings")].
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class GroupAttribute : Attribute
{
	public string Name;

	public GroupAttribute(string name)
	{
		Name = name;
	}
}
