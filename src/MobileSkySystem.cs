/*
 * Runs a day/night cycle in which time is the fraction of the current day, from 0 to 1. Awake
 * registers the component as LevelStatus.skySystem, where other scripts read time, and attaches
 * the sun and moon billboards to their lights. Each Update advances time and turns both lights
 * through a full circle per day. It samples gradient textures at the current time to colour the
 * sun, ambient light, fog, clouds and sky, and it switches lights and night-light objects on and
 * off. SetTime jumps to a new time and notifies the sounds and siege scripts.
 */
using System;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Events;

[Serializable]
public class MobileSkySystem : UnityEngine.MonoBehaviour
{
	public float scaleFactor;

	/// <summary>
	/// Real seconds per full day: the default 1800 gives a 30-minute day.
	/// </summary>
	public float dayInterval;

	public float time;

	public bool setRandomTimeOnStart;

	public float randomTimeMin;

	public float randomTimeMax;

	public Texture2D noSunAmbientLight;

	public Texture2D customAmbientLight;

	public float ambientMult;

	public Color customFogColor;

	public Texture2D customCloudsTint;

	public float cloudsMult;

	public float changeCloudsMinAlpha;

	public Texture2D[] clouds;

	public Transform cloudsMesh;

	public float cloudsSpeed;

	public Transform clearSkyMesh;

	public float clearSkyMult;

	public Texture2D sunColorGradient;

	public Transform sunBillboard;

	public Transform sunDirectLight;

	public Vector3 sunStartAngles;

	public Transform moonBillboard;

	public Transform moonDirectLight;

	public Vector3 moonStartAngles;

	public bool affectTerrain;

	public float baseFlashlight;

	public GameObject nightLightsRoot;

	/// <summary>
	/// Night runs from nightStart, past the end of the day, to nightEnd. With the defaults 0.8 and
	/// 0.22, the night lights are on below 0.22 and above 0.8.
	/// </summary>
	public float nightStart;

	public float nightEnd;

	public bool caves;

	public Color cavesAmbientColor;

	public Color cavesFogColor;

	public float lightmapGain;

	public float lightmapKnee;

	public float lightmapCompress;

	[UnityEngine.HideInInspector]
	public DayNightSounds soundsScript;

	[UnityEngine.HideInInspector]
	public Color currentAmbientLight;

	[UnityEngine.HideInInspector]
	public Color currentFogColor;

	[UnityEngine.HideInInspector]
	public int day;

	/// <summary>
	/// Tracks whether nightLightsRoot is active. CheckNightLights calls SetActive only when this
	/// flag differs from what the time calls for.
	/// </summary>
	[UnityEngine.HideInInspector]
	public bool switched;

	/// <summary>
	/// Day number on which the clouds texture was last replaced, so the texture changes at most
	/// once per day.
	/// </summary>
	private int cloud;

	private Renderer sr;

	private Renderer cr;

	private Light sunLight;

	private Light moonLight;

	private Color initialSkyColor;

	public MobileSkySystem()
	{
		this.scaleFactor = 1000f;
		this.dayInterval = 1800f;
		this.time = 0.4f;
		this.randomTimeMax = 1f;
		this.ambientMult = 1f;
		this.customFogColor = new Color(0.6549f, 0.66275f, 0.66275f, 1f);
		this.cloudsMult = 1f;
		this.changeCloudsMinAlpha = 0.0001f;
		this.cloudsSpeed = 0.333f;
		this.clearSkyMult = 1f;
		this.sunStartAngles = new Vector3(-90f, 270f, 0);
		this.moonStartAngles = new Vector3(90f, 0, 0);
		this.baseFlashlight = 0.25f;
		this.nightStart = 0.8f;
		this.nightEnd = 0.22f;
		this.lightmapGain = 1f;
		this.lightmapKnee = 0.5f;
		this.lightmapCompress = 0.33f;
		this.day = 1;
	}

	public virtual void Awake()
	{
		LevelStatus.skySystem = this;
		this.soundsScript = (DayNightSounds)UnityEngine.Object.FindObjectOfType(typeof(DayNightSounds));
		if (this.setRandomTimeOnStart)
			this.time = UnityEngine.Random.Range(this.randomTimeMin, this.randomTimeMax);
		this.sr = this.clearSkyMesh.GetComponent<Renderer>();
		this.cr = this.cloudsMesh.GetComponent<Renderer>();
		this.sunLight = this.sunDirectLight.GetComponent<Light>();
		this.moonLight = this.moonDirectLight.GetComponent<Light>();
		// The sky colour is read once, so each frame tints the original colour rather than
		// compounding on the previous frame's tint.
		this.initialSkyColor = this.sr.material.GetColor("_Color");
		this.cr.material.SetTexture("_MainTex", this.clouds[UnityEngine.Random.Range(0, this.clouds.Length)]);
		// The sky root is scaled by scaleFactor, and the billboards below sit at 0.95 of that
		// distance from the sky centre, 950 units by default.
		this.transform.localScale = this.transform.localScale * this.scaleFactor;
		this.sunDirectLight.position = this.clearSkyMesh.position;
		this.moonDirectLight.position = this.clearSkyMesh.position;
		// SetTime must come after the renderers are fetched, because it can change the clouds
		// material. Since newTime equals time here, it does not add a day.
		this.SetTime(this.time);
		this.sunBillboard.position = this.clearSkyMesh.position;
		this.moonBillboard.position = this.clearSkyMesh.position;
		this.sunBillboard.rotation = this.sunDirectLight.rotation;
		this.moonBillboard.rotation = this.moonDirectLight.rotation;
		// The billboards copy their lights' rotation, are parented to the lights, then are moved
		// back along -forward. This keeps each billboard opposite its light's forward direction as
		// Update turns the light.
		this.sunBillboard.parent = this.sunDirectLight;
		this.moonBillboard.parent = this.moonDirectLight;
		this.sunBillboard.Translate(-UnityEngine.Vector3.forward * this.scaleFactor * 0.95f);
		this.moonBillboard.Translate(-UnityEngine.Vector3.forward * this.scaleFactor * 0.95f);
	}

	public virtual void Update()
	{
		this.time += UnityEngine.Time.deltaTime / this.dayInterval;
		// Passing 1 wraps time to 0 and counts a new day. The small overshoot is dropped.
		if (!(this.time <= 1f))
		{
			this.time = 0f;
			this.day++;
		}
		// The lights turn 360 degrees per day about X, so at time 0.25 the sun sits 90 degrees
		// past sunStartAngles.x.
		this.sunDirectLight.localEulerAngles = new Vector3(this.sunStartAngles.x + this.time * 360, this.sunStartAngles.y, this.sunStartAngles.z);
		this.moonDirectLight.localEulerAngles = new Vector3(this.moonStartAngles.x + this.time * 360, this.moonStartAngles.y, this.moonStartAngles.z);
		this.cloudsMesh.transform.Rotate(0f, this.cloudsSpeed * UnityEngine.Time.deltaTime, 0f);
		Color sunColor = this.sunColorGradient.GetPixelBilinear(this.time, 0.5f);
		// Caves use a fixed ambient colour. Otherwise the ambient texture is chosen by
		// GameStatus.enableLights, sampled at u = time, then scaled by ambientMult.
		this.currentAmbientLight = ((!this.caves) ? ((!GameStatus.enableLights) ? this.noSunAmbientLight.GetPixelBilinear(this.time, 0.5f) : this.customAmbientLight.GetPixelBilinear(this.time, 0.5f)) * this.ambientMult : this.cavesAmbientColor);
		RenderSettings.ambientLight = this.currentAmbientLight;
		this.currentFogColor = ((!this.caves) ? this.customFogColor * this.currentAmbientLight * this.clearSkyMult : this.cavesFogColor);
		RenderSettings.fogColor = ((LevelStatus.underwaterScript != null && LevelStatus.underwaterScript.belowWater) ? (this.currentAmbientLight * LevelStatus.underwaterScript.uColor) : this.currentFogColor);
		Color cloudsGradient = this.customCloudsTint.GetPixelBilinear(this.time, 0.5f);
		Color cloudsTint = cloudsGradient * this.cloudsMult;
		// The clouds alpha comes straight from the gradient, unaffected by cloudsMult, because it
		// also decides below when the clouds are faint enough to swap.
		cloudsTint.a = cloudsGradient.a;
		this.cr.material.SetColor("_TintColor", cloudsTint);
		Color skyColor = this.initialSkyColor * this.currentAmbientLight * this.clearSkyMult;
		skyColor.a = 1f;
		this.sr.material.SetColor("_Color", skyColor);
		// A new clouds texture is picked only after the day counter has moved past cloud and the
		// tint alpha is at most changeCloudsMinAlpha. This way the swap happens while the clouds
		// are nearly invisible.
		if (this.cloud < this.day && !(cloudsTint.a > this.changeCloudsMinAlpha))
		{
			this.cr.material.SetTexture("_MainTex", this.clouds[UnityEngine.Random.Range(0, this.clouds.Length)]);
			this.cloud = this.day;
		}
		this.sunLight.color = sunColor;
		// A light counts as up when its billboard is above the sky centre. The moon light also
		// stays off while the player's flashlight is on, unless the quality level is above 3.
		this.sunLight.enabled = (!this.caves && GameStatus.enableLights && this.sunBillboard.position.y > this.clearSkyMesh.position.y);
		this.moonLight.enabled = (!this.caves && GameStatus.enableLights && (LevelStatus.player == null || !LevelStatus.player.flashlight || UnityEngine.QualitySettings.GetQualityLevel() > 3) && this.moonBillboard.position.y > this.clearSkyMesh.position.y);
		if (this.affectTerrain && UnityEngine.Terrain.activeTerrain)
			UnityEngine.Terrain.activeTerrain.terrainData.wavingGrassTint = this.currentAmbientLight;
		if (this.nightLightsRoot != null)
			this.CheckNightLights();
	}

	public virtual void SetTime(float newTime)
	{
		// Moving time backwards counts as a new day, and the clouds are swapped at once instead of
		// waiting for them to fade.
		if (!(newTime >= this.time))
		{
			this.day++;
			this.cr.material.SetTexture("_MainTex", this.clouds[UnityEngine.Random.Range(0, this.clouds.Length)]);
			this.cloud = this.day;
		}
		this.time = newTime;
		if (this.nightLightsRoot != null)
		{
			// switched is set to the opposite of what the time calls for (true by day, false by
			// night), so the CheckNightLights call that follows always applies the state:
			// SetActive(false) by day and SetActive(true) by night.
			this.switched = (!(this.time < this.nightEnd) && !(this.time > this.nightStart));
			this.CheckNightLights();
		}
		if (this.soundsScript != null)
			this.soundsScript.SetupSounds();
		BaseSeige[] sieges = UnityEngine.Object.FindObjectsOfType(typeof(BaseSeige)) as BaseSeige[];
		foreach (BaseSeige baseSeige in sieges)
		{
			baseSeige.time = -1f;
			baseSeige.SetTime();
		}
	}

	/// <summary>
	/// Formats a day fraction as a 24-hour clock string, and a negative anyTime means the current
	/// time. For 0.4, the 34560 seconds give 9 hours and 36 minutes, returned as 09:36, or 09:36:00
	/// with seconds.
	/// </summary>
	public virtual string GetTime(float anyTime, bool showSeconds)
	{
		if (!(anyTime >= 0f))
			anyTime = this.time;
		float totalSeconds = anyTime * 86400;
		float hours = Mathf.Floor(totalSeconds / 3600f);
		float minutes = Mathf.Floor(totalSeconds % 3600f / 60f);
		float seconds = Mathf.Floor(totalSeconds % 3600f % 60f);
		return ((hours >= 10f) ? hours.ToString() + ":" : "0" + hours.ToString() + ":") + ((minutes >= 10f) ? minutes.ToString() : "0" + minutes.ToString()) + ((!showSeconds) ? string.Empty : ":" + ((seconds >= 10f) ? seconds.ToString() : "0" + seconds.ToString()));
	}

	/// <summary>
	/// Day is the closed range from nightEnd to nightStart. The root is deactivated only when
	/// switched is true and activated only when it is false, so it is touched once per change
	/// rather than every frame.
	/// </summary>
	public virtual void CheckNightLights()
	{
		if (this.switched && !(this.time < this.nightEnd) && !(this.time > this.nightStart))
		{
			this.nightLightsRoot.SetActive(false);
			this.switched = false;
		}
		else if (!this.switched && (this.time < this.nightEnd || !(this.time <= this.nightStart)))
		{
			this.nightLightsRoot.SetActive(true);
			this.switched = true;
		}
	}
}
