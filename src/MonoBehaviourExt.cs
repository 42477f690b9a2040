using UnityEngine;

/// <summary>
/// The common base of the project's scripts; it adds nothing to MonoBehaviour.
/// </summary>
public class MonoBehaviourExt : MonoBehaviour
{
}
