/*
 * Moves an object along its local axes at a speed that is randomised once, pushed by constant
 * forces and scaled by a dampening factor. A separate gravity makes it fall in world space. Start
 * adds random offsets to the inspector values, then Update turns forces into speeds and speeds
 * into movement each frame.
 */
using System;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Events;

[Serializable]
public class moveThisAdvanced : UnityEngine.MonoBehaviour
{
	public float translationSpeedX;

	public float translationSpeedY;

	public float translationSpeedZ;

	public float translationSpeedXRnd;

	public float translationSpeedYRnd;

	public float translationSpeedZRnd;

	public float forceX;

	public float forceY;

	public float forceZ;

	public float forceXRnd;

	public float forceYRnd;

	public float forceZRnd;

	public float gravity;

	public float dampening;

	private float dampeningTargetAtNextSecond;

	private float dampeningTime;

	public float speedTreshold;

	private float gravityAdd;

	public moveThisAdvanced()
	{
		this.translationSpeedY = 1f;
		this.gravity = -10f;
		this.dampening = 1f;
		this.speedTreshold = 0.001f;
	}

	public virtual void Start()
	{
		// Each value gains a uniform offset in [-Rnd/2, Rnd/2], so a forceXRnd of 2 shifts forceX
		// by anything from -1 to 1.
		this.forceX += UnityEngine.Random.value * this.forceXRnd - this.forceXRnd / 2;
		this.forceY += UnityEngine.Random.value * this.forceYRnd - this.forceYRnd / 2;
		this.forceZ += UnityEngine.Random.value * this.forceZRnd - this.forceZRnd / 2;
		this.translationSpeedX += this.translationSpeedXRnd * UnityEngine.Random.value - this.translationSpeedXRnd / 2;
		this.translationSpeedY += this.translationSpeedYRnd * UnityEngine.Random.value - this.translationSpeedYRnd / 2;
		this.translationSpeedZ += this.translationSpeedZRnd * UnityEngine.Random.value - this.translationSpeedZRnd / 2;
	}

	public virtual void Update()
	{
		// Speeds smaller in size than speedTreshold are snapped to zero before the forces are
		// added.
		if (!(Mathf.Abs(this.translationSpeedX) >= this.speedTreshold))
			this.translationSpeedX = 0;
		if (!(Mathf.Abs(this.translationSpeedY) >= this.speedTreshold))
			this.translationSpeedY = 0;
		if (!(Mathf.Abs(this.translationSpeedZ) >= this.speedTreshold))
			this.translationSpeedZ = 0;
		this.translationSpeedX += UnityEngine.Time.deltaTime * this.forceX;
		this.translationSpeedY += UnityEngine.Time.deltaTime * this.forceY;
		this.translationSpeedZ += UnityEngine.Time.deltaTime * this.forceZ;
		// dampeningTime keeps growing and serves as the Lerp factor, which Lerp clamps to 1. With
		// dampening 0.9 and a speed of 10, at 0.5 seconds the speed becomes 9.5. After the first
		// second, every frame multiplies the speed by 0.9 outright. The default dampening of 1
		// leaves speeds unchanged.
		this.dampeningTime += UnityEngine.Time.deltaTime;
		this.dampeningTargetAtNextSecond = this.translationSpeedX * this.dampening;
		this.translationSpeedX = Mathf.Lerp(this.translationSpeedX, this.dampeningTargetAtNextSecond, this.dampeningTime);
		this.dampeningTargetAtNextSecond = this.translationSpeedY * this.dampening;
		this.translationSpeedY = Mathf.Lerp(this.translationSpeedY, this.dampeningTargetAtNextSecond, this.dampeningTime);
		this.dampeningTargetAtNextSecond = this.translationSpeedZ * this.dampening;
		this.translationSpeedZ = Mathf.Lerp(this.translationSpeedZ, this.dampeningTargetAtNextSecond, this.dampeningTime);
		transform.Translate(new UnityEngine.Vector3(this.translationSpeedX, this.translationSpeedY, this.translationSpeedZ) * UnityEngine.Time.deltaTime);
		// Gravity builds its own falling speed in gravityAdd, which is applied in world space and
		// never dampened or clamped. The object therefore falls straight down whatever its
		// rotation.
		this.gravityAdd += this.gravity * UnityEngine.Time.deltaTime;
		transform.Translate(new UnityEngine.Vector3(0, this.gravityAdd, 0) * UnityEngine.Time.deltaTime, UnityEngine.Space.World);
	}
}
