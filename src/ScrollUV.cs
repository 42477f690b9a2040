/*
 * Scrolls the renderer's main texture by shifting its offset with time.
 */
using UnityEngine;

public class ScrollUV : MonoBehaviour
{
	protected Renderer baseRenderer;

	public float PhaseOffset = -1;
	public Vector2 ScrollSpeed = new Vector2(0.1f, 0.1f);

	void Start()
	{
		baseRenderer = GetComponent<Renderer> ();
		// -1 means pick a random phase, so copies of this object do not scroll in step.
		if (PhaseOffset == -1 ) 
			PhaseOffset = Random.Range (0f, 10000f);
	}

	void Update ()
	{
		Vector2 virtualScroll = ScrollSpeed * (PhaseOffset + Time.time);
		// The cast drops the whole part and keeps the fraction: 3.7 becomes 0.7, and -1.3 becomes
		// -0.3.
		virtualScroll.x -= (int)virtualScroll.x;
		virtualScroll.y -= (int)virtualScroll.y;
		baseRenderer.material.mainTextureOffset = virtualScroll;
	}
}
