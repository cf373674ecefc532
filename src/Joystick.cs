using UnityEngine;
using System;

/// <summary>
/// On-screen touch stick: a touch that begins inside touchZone (screen pixels) sets position (-1..1 per axis,
/// full at radius pixels from where it began) while it lasts (IsFingerDown); tapCount counts touches begun within
/// tapTime of each other and drops to 0 when none follows. Without touches everything stays at zero.
/// </summary>
[Serializable]
public class Joystick : MonoBehaviour
{
	public Rect touchZone = new Rect(0, 0, 300, 300);
	public float radius = 80;
	public float tapTime = 0.3f;

	[NonSerialized] public Vector2 position;
	[NonSerialized] public int tapCount;

	private bool fingerDown;
	private Vector2 origin;
	private Vector2 last;
	private float lastTapTime = -100;

	public virtual bool IsFingerDown()
	{
		return fingerDown;
	}

	public virtual void Update()
	{
		bool found = false;
		for (int i = 0; i < Input.touchCount; i++)
		{
			Touch touch = Input.GetTouch(i);
			if (!fingerDown && touch.phase == TouchPhase.Began && touchZone.Contains(touch.position))
			{
				tapCount = Time.time - lastTapTime <= tapTime ? tapCount + 1 : 1;
				lastTapTime = Time.time;
				origin = touch.position;
				last = origin;
				fingerDown = true;
			}
			// The stick's touch is the one nearest to where it was last frame.
			if (fingerDown && !found && ((Vector3)touch.position - (Vector3)last).magnitude < radius * 2 && touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled)
			{
				last = touch.position;
				position = new Vector2(Mathf.Clamp((last.x - origin.x) / radius, -1, 1), Mathf.Clamp((last.y - origin.y) / radius, -1, 1));
				found = true;
			}
		}
		if (!found)
		{
			fingerDown = false;
			position = Vector2.zero;
		}
		if (!fingerDown && Time.time - lastTapTime > tapTime) tapCount = 0;
	}
}
