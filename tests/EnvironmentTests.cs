/*
 * Tests for the environment scripts: the sky clock and lighting, ambience and music, underwater
 * effects and water levels, lamps, fire, blood pools, distance culling and vegetation materials.
 * Each test builds a scene with helpers such as Sky, Ambience, Music, Wading, Lake and Zone, steps
 * time with Step or Run, and checks renderer, light, audio and RenderSettings state. Many checks
 * go through global state (RenderSettings, QualitySettings, Time.timeScale, LevelStatus,
 * GameStatus) that tests set directly. When a value is set, relative to the steps, decides what
 * the next step sees.
 */
using System;
using UnityEngine;
using Xunit;

public class EnvironmentTests : GameTest
{
	/// <summary>
	/// Gives each renderer its own white material, so scripts that tint or swap materials have
	/// something to change.
	/// </summary>
	static Renderer Rend(string name)
	{
		Renderer r = Add<MeshRenderer>(Obj(name, Vector3.zero));
		r.sharedMaterial = new Material((Shader)null) { color = Color.white };
		return r;
	}

	// A sky whose gradients are dark at midnight and bright at noon.
	static MobileSkySystem Sky(float time, Action<MobileSkySystem> setup = null)
	{
		// Pixels 0 and 2 are the midnight ends and pixel 1 is noon. The dark ends also have zero
		// alpha, which the cloud tint check relies on.
		Texture2D grad = new Texture2D(3, 1);
		grad.SetPixel(0, 0, new Color(0.1f, 0.1f, 0.1f, 0f));
		grad.SetPixel(1, 0, Color.white);
		grad.SetPixel(2, 0, new Color(0.1f, 0.1f, 0.1f, 0f));
		return Add<MobileSkySystem>(Obj("Sky", Vector3.zero), s =>
		{
			// time is a fraction of the day: 0 is midnight, 0.5 noon, 0.75 evening.
			s.time = time;
			s.clearSkyMesh = Rend("ClearSky").transform;
			s.cloudsMesh = Rend("Clouds").transform;
			s.clouds = new Texture2D[] { new Texture2D(1, 1) };
			s.sunDirectLight = Add<Light>(Obj("Sun", Vector3.zero)).transform;
			s.moonDirectLight = Add<Light>(Obj("Moon", Vector3.zero)).transform;
			s.sunBillboard = Obj("SunBoard", Vector3.zero).transform;
			s.moonBillboard = Obj("MoonBoard", Vector3.zero).transform;
			// One gradient serves all four colour curves, so every one of them is bright at noon
			// and dark at midnight.
			s.sunColorGradient = s.customAmbientLight = s.noSunAmbientLight = s.customCloudsTint = grad;
			if (setup != null) setup(s);
		});
	}

	static DayNightSounds Ambience()
	{
		// Each clip lasts 5 s: birds by day and crickets by night, on the object's AudioSource.
		return Add<DayNightSounds>(Obj("Ambience", Vector3.zero), d => { d.daySound = new AudioClip("birds", 5f); d.nightSound = new AudioClip("crickets", 5f); });
	}

	[Fact]
	public void DayClockSwitchesNightLightsAndAmbience()
	{
		MobileSkySystem sky = null; GameObject lamps = null; DayNightSounds amb = null;
		Build(() =>
		{
			lamps = Obj("NightLights", Vector3.zero);
			amb = Ambience();
			// With a 10 s day, each second of simulated time advances the clock by 0.1.
			sky = Sky(0.75f, s => { s.dayInterval = 10f; s.nightLightsRoot = lamps; });
		});
		Step();
		// 0.75 is still daytime, so the night lights are off and the birds play.
		Assert.False(lamps.activeSelf);
		Assert.Equal("birds", amb.GetComponent<AudioSource>().clip.name);
		Run(1f);
		// One second moves the clock from 0.75 to about 0.85, which is night.
		Assert.InRange(sky.time, 0.84f, 0.86f);
		Assert.True(lamps.activeSelf);
		Assert.Equal("crickets", amb.GetComponent<AudioSource>().clip.name);
		Assert.True(amb.GetComponent<AudioSource>().isPlaying);
		sky.SetTime(0.5f);
		// Setting a time earlier than the current one counts as reaching the next day, so day
		// reads 2.
		Assert.Equal(2, sky.day);
		Assert.False(lamps.activeSelf);
		// The asserts show that -1 formats the current time as hours and minutes, and that true
		// adds seconds: 0.75 of a day is 18:00:00.
		Assert.Equal("12:00", sky.GetTime(-1f, false));
		Assert.Equal("18:00:00", sky.GetTime(0.75f, true));
		// The ambience switches back only on the next step, not inside SetTime.
		Step();
		Assert.Equal("birds", amb.GetComponent<AudioSource>().clip.name);
	}

	[Fact]
	public void SkyLightsTheWorldByTimeOfDay()
	{
		MobileSkySystem sky = null; Light sun = null, moon = null;
		// A huge day length freezes the clock at the time given.
		Build(() => { sky = Sky(0.5f, s => s.dayInterval = 1e6f); sun = sky.sunDirectLight.GetComponent<Light>(); moon = sky.moonDirectLight.GetComponent<Light>(); });
		Step();
		Assert.True(RenderSettings.ambientLight.grayscale > 0.9f);
		Assert.True(sun.enabled);
		Assert.False(moon.enabled);
		// At noon the cloud tint alpha comes from the gradient's opaque middle pixel.
		Assert.True(sky.cloudsMesh.GetComponent<Renderer>().material.GetColor("_TintColor").a > 0.9f);
		sky.SetTime(0f);
		Step();
		// At midnight the ambient light comes from the dark gradient ends, and the moon replaces
		// the sun.
		Assert.True(RenderSettings.ambientLight.grayscale < 0.2f);
		Assert.False(sun.enabled);
		Assert.True(moon.enabled);
		Assert.Equal(RenderSettings.fogColor, sky.currentFogColor);
		// Cave mode uses its own ambient colour in place of the gradient and keeps the moon off.
		sky.caves = true;
		sky.cavesAmbientColor = Color.red;
		Step();
		Assert.Equal(Color.red, RenderSettings.ambientLight);
		Assert.False(moon.enabled);
	}

	[Fact]
	public void DivingCameraGetsUnderwaterFogSoundAndSurface()
	{
		UnderwaterEffects uw = null; Transform cam = null; DayNightSounds amb = null;
		AudioClip under = new AudioClip("bubbles", 3f), above = new AudioClip("wind", 3f);
		// Linear fog is set before Build so that surfacing can be checked as restoring it.
		RenderSettings.fogMode = FogMode.Linear;
		Build(() =>
		{
			Level();
			cam = Obj("Camera", new Vector3(0f, 1f, 0f)).transform;
			cam.tag = "MainCamera";
			cam.gameObject.AddComponent<Camera>();
			cam.gameObject.AddComponent<AudioSource>();
			amb = Ambience();
			Sky(0.5f);
			uw = Add<UnderwaterEffects>(Obj("Water", Vector3.zero), u =>
			{
				u.uAudio = under; u.aAudio = above;
				// Two renderers, one for the water surface seen from above and one seen from
				// below.
				u.waterSurface = Rend("Surface"); u.underwaterSurface = Rend("UnderSurface");
			});
		});
		Step();
		AudioSource ambAu = amb.GetComponent<AudioSource>(), camAu = cam.GetComponent<AudioSource>();
		// The ambience volume above water, used later to check that surfacing restores it.
		float dry = ambAu.volume;
		Assert.Equal(above, camAu.clip);
		// Moving the camera from y 1 to y -1 takes it below the water level.
		cam.position = new Vector3(0f, -1f, 0f);
		Step();
		Assert.True(uw.belowWater);
		Assert.Equal(FogMode.ExponentialSquared, RenderSettings.fogMode);
		// Underwater fog is exponential squared with a density of 0.05.
		Assert.Equal(0.05f, RenderSettings.fogDensity);
		Assert.True(camAu.isPlaying && camAu.loop && camAu.clip == under);
		Assert.True(uw.underwaterSurface.enabled && !uw.waterSurface.enabled);
		// Diving turns the ambience down from its dry volume.
		Assert.True(ambAu.volume < dry);
		cam.position = new Vector3(0f, 1f, 0f);
		Step();
		Assert.Equal(FogMode.Linear, RenderSettings.fogMode);
		Assert.Equal(above, camAu.clip);
		Assert.True(!uw.underwaterSurface.enabled && uw.waterSurface.enabled);
		Assert.Equal(dry, ambAu.volume);
	}

	/// <summary>
	/// The MainCamera tag lets scripts find this camera as the main one.
	/// </summary>
	static Camera MainCam(Vector3 pos)
	{
		GameObject cam = Obj("Camera", pos);
		cam.tag = "MainCamera";
		return cam.AddComponent<Camera>();
	}

	[Fact]
	public void LampsFollowNightDarknessZoneAndFade()
	{
		MobileSkySystem sky = null; Light amb = null, flick = null, zone = null, flash = null;
		Build(() =>
		{
			Level();
			MainCam(Vector3.zero);
			// 0.9 is deep night, frozen there by the huge day length.
			sky = Sky(0.9f, s => s.dayInterval = 1e6f);
			amb = Add<Light>(Obj("Ambient", Vector3.zero));
			Add<AmbientLight>(amb.gameObject, a => a.ambientLight = amb);
			flick = Add<Light>(Obj("Neon", Vector3.zero));
			// A probability of 1 makes the light flicker at every chance.
			Add<FlickeringLight>(flick.gameObject, f => f.flickeringProbability = 1f);
			zone = Add<Light>(Obj("ZoneLamp", new Vector3(0f, 0f, 5f)));
			// This lamp belongs to AI zone 2 and should light only while that zone is active.
			Add<AIZoneLight>(zone.gameObject, z => { z.aiZoneLight = zone; z.thisTransform = zone.transform; z.aiZone = 2; });
			flash = Add<Light>(Obj("Flash", Vector3.zero), l => l.intensity = 2f);
			Add<FadeLight>(flash.gameObject);
		});
		// The active zone is set after Build, before the first step.
		LevelStatus.aiZone = 2;
		Step();
		float night = amb.intensity;
		Assert.True(amb.enabled && flick.enabled);
		// Flickering has changed the light's colour away from white.
		Assert.NotEqual(Color.white, flick.color);
		// No fading has happened yet in the first step.
		Assert.Equal(2f, flash.intensity);
		Run(1f);
		Assert.True(zone.enabled);
		Assert.True(flash.intensity < 2f);
		Run(0.3f);
		// Within 1.3 s the flash fades below 2 and then switches itself off.
		Assert.False(flash.enabled);
		sky.SetTime(0.5f);
		LevelStatus.aiZone = 1;
		Run(1f);
		Assert.False(flick.enabled);
		// At noon in zone 1 the neon is off, the ambient light is dimmer than at night and the
		// zone lamp is off.
		Assert.True(amb.intensity < night);
		Assert.False(zone.enabled);
	}

	[Fact]
	public void N9_LightScriptsWithoutSkyOrLightDoNotFail()
	{
		Light neon = null, fire = null; AmbientLight amb = null; AIZoneLight zone = null; GameObject flash = null;
		Build(() =>
		{
			Level();
			MainCam(Vector3.zero);
			// With no sky in the scene, the lights must keep their set intensities.
			neon = Add<Light>(Obj("Neon", Vector3.zero), l => l.intensity = 0.7f);
			Add<FlickeringLight>(neon.gameObject);
			fire = Add<Light>(Obj("FireLight", Vector3.zero), l => l.intensity = 0.6f);
			Add<FlickeringParticleSystem>(Obj("Fire", Vector3.zero), f => f.particleLight = fire);
			amb = Add<AmbientLight>(Obj("Ambient", Vector3.zero));
			zone = Add<AIZoneLight>(Obj("Zone", Vector3.zero));
			flash = Obj("Flash", Vector3.zero);
			Add<FadeLight>(flash);
		});
		Run(0.5f);
		Assert.True(neon.enabled && fire.enabled);
		Assert.Equal(0.7f, neon.intensity);
		Assert.Equal(0.6f, fire.intensity);
		// Both scripts disable themselves when no light is assigned.
		Assert.False(amb.enabled || zone.enabled);
		// With no Light on the flash object, FadeLight removes itself.
		Assert.Null(flash.GetComponent<FadeLight>());
	}

	static BackgroundMusic Music()
	{
		return Add<BackgroundMusic>(Obj("Music", Vector3.zero), m =>
		{
			m.fightMusicSource = Add<AudioSource>(Obj("FightMusic", Vector3.zero));
			m.backMusicSource = Add<AudioSource>(Obj("BackMusic", Vector3.zero));
			m.fightMusic = new AudioClip[] { new AudioClip("battle", 60f) };
			m.backMusic = new AudioClip[] { new AudioClip("calm", 60f) };
			// Cross-fades between tracks take 0.3 s.
			m.mixTime = 0.3f;
		});
	}

	[Fact]
	public void BirdsPauseMusicAndFightMusicTakesOverWhileSpotted()
	{
		BackgroundMusic music = null; AudioSource birds = null; GameObject enemy = null;
		Build(() =>
		{
			Level();
			MakePlayer(Vector3.zero);
			enemy = Obj("Enemy", new Vector3(0f, 1f, 10f));
			enemy.tag = "Enemy";
			enemy.AddComponent<BoxCollider>();
			// The enemy starts inactive, so no fight is seen at first.
			enemy.SetActive(false);
			Sky(0.5f, s => s.dayInterval = 1e6f);
			music = Music();
			birds = Add<AudioSource>(Obj("Birds", Vector3.zero));
			Add<AmbienceRandomSound>(birds.gameObject, a =>
			{
				a.clips = new AudioClip[] { new AudioClip("bird", 1f) };
				// Birds sing only between times 0.25 and 0.75, then wait 100 s, so a single bird
				// clip plays in this test. muteBackMusic pauses the music while they sing.
				a.timeFrom = 0.25f; a.timeTo = 0.75f; a.nextClipDelayMin = a.nextClipDelayMax = 100f; a.muteBackMusic = true;
			});
		});
		Run(0.5f);
		Assert.True(birds.isPlaying);
		// Background music is paused while the bird clip plays.
		Assert.False(music.backMusicSource.isPlaying);
		Run(2.5f);
		Assert.False(birds.isPlaying);
		// After the one-second clip the birds stop and the music fades back in above 0.8.
		Assert.True(music.backMusicSource.isPlaying && music.backMusicSource.volume > 0.8f);
		Assert.False(music.fightMusicSource.isPlaying);
		enemy.SetActive(true);
		Run(3f);
		// A visible enemy turns on the fight state, and the fight music takes over from the
		// background music.
		Assert.True(LevelStatus.fight);
		Assert.True(music.fightMusicSource.isPlaying && music.fightMusicSource.volume > 0.8f);
		Assert.True(music.backMusicSource.volume < 0.1f);
		enemy.SetActive(false);
		Run(3f);
		Assert.False(LevelStatus.fight);
		// With the enemy gone, the fight ends and the volumes swap back.
		Assert.True(music.fightMusicSource.volume < 0.1f && music.backMusicSource.volume > 0.8f);
	}

	[Fact]
	public void MusicResumesWhenBirdsAreSwitchedOffMidClip()
	{
		BackgroundMusic music = null; AudioSource birds = null;
		Build(() =>
		{
			Level();
			Sky(0.5f, s => s.dayInterval = 1e6f);
			music = Music();
			birds = Add<AudioSource>(Obj("Birds", Vector3.zero));
			// The 5 s bird clip is still playing when the birds are switched off.
			Add<AmbienceRandomSound>(birds.gameObject, a => { a.clips = new AudioClip[] { new AudioClip("bird", 5f) }; a.muteBackMusic = true; });
		});
		Run(0.5f);
		Assert.True(music.pause);
		birds.gameObject.SetActive(false);
		Run(1f);
		// Deactivating the birds mid-clip unpauses the music.
		Assert.True(!music.pause && music.backMusicSource.isPlaying);
	}

	[Fact]
	public void FireHazardSwitchesEverythingOnAndOffTogether()
	{
		GameObject fire = null; AudioSource au = null;
		Build(() =>
		{
			Level();
			fire = Obj("Fire", Vector3.zero);
			fire.AddComponent<BoxCollider>().isTrigger = true;
			fire.AddComponent<UnityEngine.AI.NavMeshObstacle>();
			au = fire.AddComponent<AudioSource>();
			Obj("Flames", Vector3.zero, fire).AddComponent<ParticleSystem>();
			Add<FlickeringParticleSystem>(fire, f => f.sounds = new AudioClip[] { new AudioClip("roar", 10f) });
		});
		Step();
		// The trigger collider serves as the flag for whether the fire is lit.
		Func<bool> lit = () => fire.GetComponent<BoxCollider>().enabled;
		Assert.True(lit() && fire.GetComponent<UnityEngine.AI.NavMeshObstacle>().enabled && au.isPlaying && fire.GetComponentInChildren<ParticleSystem>().isPlaying);
		float t = 0f;
		// Steps 0.02 s at a time until the fire goes out, giving up after 4 s.
		while (lit() && t < 4f) { Step(); t += 0.02f; }
		// The fire must go out between 0.75 and 3.05 s after starting.
		Assert.InRange(t, 0.75f, 3.05f);
		// The nav obstacle, the sound and the flames all go off together with the collider.
		Assert.False(fire.GetComponent<UnityEngine.AI.NavMeshObstacle>().enabled || au.isPlaying || fire.GetComponentInChildren<ParticleSystem>().isPlaying);
		Run(3.1f);
		// Within another 3.1 s the fire lights again.
		Assert.True(lit());
	}

	[Fact]
	public void BloodPoolSpreadsUnderABodyAtRest()
	{
		Rigidbody body = null; GameObject pool = Engine.Prefab("BloodPool");
		// The pool prefab carries a decal that starts at 0.1 in size.
		Add<Projector>(Obj("Decal", Vector3.zero, pool), p => p.orthographicSize = 0.1f);
		Build(() =>
		{
			Level();
			body = Add<Rigidbody>(Obj("Ragdoll", new Vector3(3f, 0.6f, 0f)));
			body.gameObject.AddComponent<BoxCollider>();
			// Bleeding lasts 1 s. Mask 1 limits the ground raycast to the Default layer.
			Add<BloodPool>(body.gameObject, b => { b.bloodPoolPrefab = pool.transform; b.bloodPoolOrigin = body; b.bleedingTime = 1f; b.raycastLayerMask = 1; });
		});
		Run(1.5f);
		// Nothing is spawned in the first 1.5 s.
		Assert.Null(UnityEngine.Object.FindObjectOfType<Projector>());
		Run(1f);
		Projector decal = UnityEngine.Object.FindObjectOfType<Projector>();
		Assert.Equal(1, GameStatus.projectors);
		// The decal lands on the ground directly under the body at x 3, and GameStatus.projectors
		// counts it.
		Assert.Equal(new Vector3(3f, 0f, 0f), decal.transform.position);
		Run(5f);
		// Over five more seconds the decal grows from 0.1 to about 1.
		Assert.InRange(decal.orthographicSize, 0.95f, 1.01f);
	}

	[Fact]
	public void FarObjectsAreCulledAndNearOnesShown()
	{
		Camera cam = null; LevelOfDetail rock = null, tower = null; GameObject hut = null, house = null, shed = null;
		Build(() =>
		{
			Level();
			// The camera starts 150 m from every object.
			cam = MainCam(new Vector3(0f, 0f, 150f));
			rock = Add<LevelOfDetail>(Obj("Rock", Vector3.zero));
			rock.gameObject.AddComponent<MeshRenderer>();
			rock.gameObject.AddComponent<BoxCollider>();
			GameObject far = Obj("FarGroup", Vector3.zero);
			Add<ChangeLODDistance>(far);
			tower = Add<LevelOfDetail>(Obj("Tower", Vector3.zero, far));
			tower.gameObject.AddComponent<MeshRenderer>();
			hut = Obj("Hut", Vector3.zero); house = Obj("House", Vector3.zero); shed = Obj("Shed", Vector3.zero);
			GameObject culler = Obj("Culler", Vector3.zero);
			Add<DeactivateOnDistance>(culler, d => d.objectToDeactivate = hut);
			Add<DeactivateObjectsOnDist>(culler, d => d.objectsToDeactivate = new GameObject[] { house });
			Add<DeactObjectsOnDist>(culler, d => d.objectsToDeactivate[0].objectToDeactivate = shed);
		});
		Run(1.1f);
		// At 150 m the rock's renderer and collider are both off.
		Assert.False(rock.thisRenderer.enabled || rock.thisCollider.enabled);
		// ChangeLODDistance raises the range of its children to 500, so the tower stays visible.
		Assert.Equal(500f, tower.activeDistance);
		Assert.True(tower.thisRenderer.enabled);
		Assert.False(hut.activeSelf || house.activeSelf || shed.activeSelf);
		cam.transform.position = new Vector3(0f, 0f, 50f);
		// At 50 m everything is shown and reactivated.
		Run(1.1f);
		Assert.True(rock.thisRenderer.enabled && rock.thisCollider.enabled);
		Assert.True(hut.activeSelf && house.activeSelf && shed.activeSelf);
	}

	[Fact]
	public void TreesAndPlantsGetRandomLookQualityMaterialsAndWind()
	{
		Material oak = new Material((Shader)null) { name = "Oak" }, pine = new Material((Shader)null) { name = "Pine" };
		Material hq = new Material((Shader)null) { name = "HQ" }, mq = new Material((Shader)null) { name = "MQ" }, lq = new Material((Shader)null) { name = "LQ" }, lod = new Material((Shader)null) { name = "LOD" };
		RandomTree tree = null; RandomTree2 tree2 = null; Renderer wall = null, plant = null;
		// The quality level is set before Build so that the first material choice is made at level
		// 4.
		QualitySettings.SetQualityLevel(4);
		Build(() =>
		{
			Level();
			MainCam(new Vector3(0f, 0f, -10f));
			GameObject t = Obj("Tree", Vector3.zero);
			tree = Add<RandomTree>(t, r => { r.materials = new Material[] { oak, pine }; r.treeTransform = t.transform; r.treeRenderer = t.AddComponent<MeshRenderer>(); });
			GameObject t2 = Obj("Tree2", Vector3.zero);
			tree2 = Add<RandomTree2>(t2, r =>
			{
				r.treeMaterials = new TreeMaterials[] { new TreeMaterials { hQMaterial = hq, mQMaterial = mq, lQMaterial = lq, lodMaterial = lod } };
				r.prefabRootTransform = t2.transform; r.treeRenderer = t2.AddComponent<MeshRenderer>();
				r.lodRenderer = Add<MeshRenderer>(Obj("Lod", Vector3.zero, t2)); r.checkDistance = true;
			});
			wall = Add<MeshRenderer>(Obj("Wall", Vector3.zero));
			Add<QualityMaterialSwitcher>(wall.gameObject, q => { q.lQMaterial = lq; q.hQMaterial = hq; q.updateInterval = 1f; });
			Add<SetupAtsShaders>(Obj("Wind", Vector3.zero));
			plant = Add<MeshRenderer>(Obj("Fern", Vector3.zero));
			Add<PlantsShaderDirection>(plant.gameObject, p => { p.hQMaterial = hq; p.lQMaterial = lq; p.lodMaterial = lod; p.checkMaterial = true; p.updateInterval = 1f; p.plantRenderer = plant; p.plantTransform = plant.transform; });
		});
		Step();
		float scale = tree.transform.localScale.x;
		// The tree gets a random scale between 1 and 2.
		Assert.InRange(scale, 1f, 2f);
		Assert.Matches("^(Oak|Pine)", tree.treeRenderer.sharedMaterial.name);
		Vector3 f = tree.transform.forward;
		// _Dir holds the tree's forward direction with zero alpha.
		Assert.Equal(new Color(f.x, f.y, f.z, 0f), tree.treeRenderer.sharedMaterial.GetColor("_Dir"));
		Assert.StartsWith("HQ", tree2.treeRenderer.sharedMaterial.name);
		Color wind = Shader.GetGlobalColor("_GrassWind");
		Step();
		// The global _GrassWind colour changes from one step to the next.
		Assert.NotEqual(wind, Shader.GetGlobalColor("_GrassWind"));
		Run(1f);
		Assert.StartsWith("HQ", wall.sharedMaterial.name);
		Assert.StartsWith("HQ", plant.sharedMaterial.name);
		// The plant has no rotation, so its direction is +z.
		Assert.Equal(new Color(0f, 0f, 1f, 0f), plant.sharedMaterial.GetColor("_Dir"));
		Assert.True(tree2.treeRenderer.enabled);
		// Dropping to quality level 2 switches everything to the low-quality material within a
		// second.
		QualitySettings.SetQualityLevel(2);
		Run(1f);
		Assert.StartsWith("LQ", wall.sharedMaterial.name);
		Assert.StartsWith("LQ", tree2.treeRenderer.sharedMaterial.name);
		Assert.StartsWith("LQ", plant.sharedMaterial.name);
		QualitySettings.SetQualityLevel(1);
		Run(1f);
		// At quality level 1 the second tree shows its LOD renderer instead.
		Assert.True(tree2.lodRenderer.enabled && !tree2.treeRenderer.enabled);
	}

	static UnderwaterEffects Underwater(float level)
	{
		// The underwater effect with its water height set directly.
		return Add<UnderwaterEffects>(Obj("Underwater", Vector3.zero), u => u.waterLevel = level);
	}

	static WaterInteractions Wading(GameObject go, Action<WaterInteractions> setup = null)
	{
		// Wading effects: a ripple container with a looping wade sound for moving, and a ring
		// container for standing still.
		return Add<WaterInteractions>(go, w =>
		{
			w.movementContainer = Obj("Ripples", go.transform.position, go).transform;
			Add<AudioSource>(w.movementContainer.gameObject, a => { a.clip = new AudioClip("wade", 2f); a.loop = true; });
			Obj("Ring", go.transform.position, w.movementContainer.gameObject).AddComponent<ParticleSystem>();
			w.standingContainer = Obj("Rings", go.transform.position, go).transform;
			Obj("Ring", go.transform.position, w.standingContainer.gameObject).AddComponent<ParticleSystem>();
			// Only layer 4, Unity's built-in Water layer, counts as water here.
			w.waterLayers = 1 << 4;
			if (setup != null) setup(w);
		});
	}

	[Fact]
	public void QuestFloodsAndDrainsAndZonesSetTheLevel()
	{
		Transform lake = null, flood = null; UnderwaterEffects uw = null; WaterInteractions npc = null, crate = null;
		Build(() =>
		{
			// The level gets a single quest for the flooder to follow.
			Level((g, l) => g.levels[0].quests = new Quests[] { new Quests() });
			MakePlayer(Vector3.zero);
			uw = Underwater(-5f);
			lake = Obj("Lake", new Vector3(0f, 2f, 50f)).transform;
			flood = Obj("Flood", new Vector3(0f, 2f, 50f)).transform;
			flood.gameObject.SetActive(false);
			Add<WaterLevel>(Obj("Flooder", Vector3.zero), w =>
			{
				w.questIndex = 0; w.waterSurfNormal = lake; w.waterSurfToMove = flood; w.underwaterSurf = Obj("Under", Vector3.zero).transform;
				// The water starts at 2 m, and each phase of the rise takes 0.3 s.
				w.startWaterLevel = 2f; w.upTime = w.speedTime = w.downTime = 0.3f;
			});
			GameObject zone = Obj("Zone", Vector3.zero);
			zone.transform.localScale = new Vector3(10f, 4f, 10f);
			zone.AddComponent<BoxCollider>().isTrigger = true;
			// The 10 by 4 by 10 m trigger zone sets the water level to 5.
			Add<ChangeWaterLevel>(zone, z => z.newWaterLevel = 5f);
			GameObject n = Obj("Npc", new Vector3(2f, 0f, 0f));
			n.AddComponent<CharacterController>();
			n.AddComponent<CharacterMotor>();
			npc = Wading(n);
			GameObject c = Obj("Crate", new Vector3(-2f, 0.5f, 0f));
			c.AddComponent<BoxCollider>();
			c.AddComponent<Rigidbody>();
			crate = Wading(c);
		});
		Step();
		Assert.Equal(5f, uw.waterLevel);
		Assert.Equal(5f, npc.waterLevel);
		// The crate stays at -10000 even though it stands inside the zone.
		Assert.Equal(-10000f, crate.waterLevel);
		GameStatus.currQuestIndex = 0;
		Quests quest = LevelStatus.gameStatus.levels[0].quests[0];
		// Activating quest 0 makes the flood rise.
		quest.questState = QuestState.Activated;
		Run(4f);
		// Within four seconds the flood surface stands at about 20 m, and the underwater effect
		// follows it.
		Assert.InRange(flood.position.y, 19.9f, 20f);
		Assert.Equal(flood.position.y, uw.waterLevel);
		// During the flood, the flood surface replaces the lake and the global water level is in
		// use.
		Assert.True(flood.gameObject.activeSelf && !lake.gameObject.activeSelf && LevelStatus.useGlobalWaterLevel);
		quest.questState = QuestState.Done;
		Run(4f);
		Assert.InRange(uw.waterLevel, 1.99f, 2.01f);
		// Once the quest is done, the water drains back to 2 m and the lake returns.
		Assert.True(!flood.gameObject.activeSelf && lake.gameObject.activeSelf && !LevelStatus.useGlobalWaterLevel);
	}

	// A thin "Water" trigger on the water layer whose surface is at y.
	static GameObject Lake(float y)
	{
		// Centred 0.01 m below y with a thickness of 0.02, the box's top face lies exactly at y.
		GameObject water = Obj("Lake", new Vector3(0f, y - 0.01f, 0f));
		water.transform.localScale = new Vector3(40f, 0.02f, 40f);
		water.tag = "Water";
		// Layer 4 matches the waterLayers mask set in Wading.
		water.layer = 4;
		water.AddComponent<BoxCollider>().isTrigger = true;
		return water;
	}

	static GameObject Splash()
	{
		// A splash template with a sound source and a particle child.
		GameObject splash = Engine.Prefab("Splash");
		splash.AddComponent<AudioSource>();
		Obj("Drops", Vector3.zero, splash).AddComponent<ParticleSystem>();
		return splash;
	}

	[Fact]
	public void PlayerSplashesIntoWaterAndWades()
	{
		Player player = null; WaterInteractions wi = null;
		AudioClip splashSound = new AudioClip("splash", 1f);
		GameObject splash = Splash();
		Build(() =>
		{
			Level();
			// The player drops 3 m into a lake whose surface is at 0.5.
			player = MakePlayer(new Vector3(0f, 3f, 0f));
			wi = Wading(player.gameObject, w => { w.jumpParticle = splash; w.waterImpactSound = splashSound; });
			Underwater(-10f);
			Lake(0.5f);
		});
		Run(1f);
		GameObject drops = GameObject.Find("Splash");
		// The splash copy plays the impact sound as a one-shot.
		Assert.Contains(splashSound, drops.GetComponent<AudioSource>().oneShots);
		Assert.True(wi.inWater && !wi.underWater);
		// Standing on the ground at y 0 with the surface at 0.5 gives a depth of 0.5.
		Assert.InRange(wi.waterDepth, 0.49f, 0.51f);
		Assert.True(wi.standingContainer.GetComponentInChildren<ParticleSystem>().isPlaying);
		// Forward input makes the player move through the water.
		Engine.SetAxis("Vertical", 1f);
		Run(1f);
		Assert.True(wi.movementContainer.GetComponentInChildren<ParticleSystem>().isPlaying);
		// While moving, the ripples play and the standing rings stop.
		Assert.False(wi.standingContainer.GetComponentInChildren<ParticleSystem>().isPlaying);
		AudioSource wade = wi.movementContainer.GetComponent<AudioSource>();
		Assert.True(wade.isPlaying && wade.volume > 0.4f);
		Run(1.5f);
		// The splash copy is gone about 3.5 s after it was made.
		Assert.True(drops == null);
	}

	[Fact]
	public void CrateSinksSlowlyInWaterAndFallsNormallyOutside()
	{
		Rigidbody crate = null; GameObject splash = Splash();
		Build(() =>
		{
			Level();
			MainCam(new Vector3(0f, 10f, -20f));
			Underwater(-10f);
			Lake(10f);
			crate = Add<Rigidbody>(Obj("Crate", new Vector3(0f, 13f, 0f)));
			crate.gameObject.AddComponent<BoxCollider>();
			// Advanced mode applies its own water gravity and drag to the crate's body.
			Wading(crate.gameObject, w => { w.advanced = true; w.waterGravity = 2f; w.waterDrag = 3f; w.jumpParticle = splash; });
		});
		Run(1f);
		// The crate falls from 13 m into the lake at 10 and makes a splash.
		Assert.NotNull(GameObject.Find("Splash"));
		Run(1.5f);
		Assert.False(crate.useGravity);
		Assert.Equal(3f, crate.drag);
		Assert.InRange(crate.velocity.y, -1f, -0.1f);
		// In water, gravity is off and drag is 3, so the crate sinks slowly at between 0.1 and 1
		// m/s.
		Assert.InRange(crate.position.y, 1f, 9f);
		crate.position = new Vector3(0f, 13f, 0f);
		Run(0.1f);
		Assert.True(crate.useGravity);
		// Back above the water, normal gravity returns and drag resets to 0.
		Assert.Equal(0f, crate.drag);
	}

	[Fact]
	public void PropsWithoutRigidbodyEnterWaterWithoutSplashing()
	{
		WaterInteractions barrel = null, crate = null;
		Build(() =>
		{
			Level();
			MainCam(new Vector3(0f, 10f, -20f));
			Underwater(-10f);
			// The lake gets a kinematic rigidbody.
			Lake(0.5f).AddComponent<Rigidbody>().isKinematic = true;
			GameObject b = Obj("Barrel", new Vector3(2f, 0.5f, 0f)), c = Obj("Crate", new Vector3(-2f, 0.5f, 0f));
			b.AddComponent<BoxCollider>();
			c.AddComponent<BoxCollider>();
			barrel = Wading(b, w => w.jumpParticle = Splash());
			// Both props start in the water without rigidbodies of their own.
			crate = Wading(c, w => { w.advanced = true; w.jumpParticle = Splash(); });
		});
		Step();
		Assert.True(barrel.inWater && crate.inWater);
		Assert.False(barrel.underWater);
		Assert.InRange(barrel.waterDepth, 0.49f, 0.51f);
		// Props that start in the water produce no splash.
		Assert.Null(GameObject.Find("Splash"));
	}

	[Fact]
	public void NightRunsFromJustPastNightStartToNightEndAcrossMidnight()
	{
		MobileSkySystem sky = null; GameObject lamps = null; AudioSource amb = null;
		Build(() =>
		{
			lamps = Obj("NightLights", Vector3.zero);
			amb = Ambience().GetComponent<AudioSource>();
			// At 0.79 with a 10 s day, the clock gains 0.1 per second.
			sky = Sky(0.79f, s => { s.dayInterval = 10f; s.nightLightsRoot = lamps; });
		});
		Run(0.08f);
		// 0.08 s later the time is 0.798: still before 0.8 and still day.
		Assert.True(sky.time < 0.8f && !lamps.activeSelf && amb.clip.name == "birds");
		Run(0.06f);
		// Another 0.06 s reaches 0.804, just past 0.8, and night begins.
		Assert.True(lamps.activeSelf && amb.clip.name == "crickets");
		Run(2f);
		// Two more seconds pass midnight: about 1.004 wraps to 0.004 on day 2, still night.
		Assert.True(sky.time < 0.1f && sky.day == 2 && lamps.activeSelf);
		Run(2.2f);
		// 2.2 s later the time is about 0.224, and day has returned.
		Assert.True(sky.time > 0.22f && !lamps.activeSelf && amb.clip.name == "birds");
	}

	[Fact]
	public void DistanceOverrideReachesHiddenChildrenAndTreesOnly()
	{
		LevelOfDetail hidden = null, outside = null; RandomTree tree = null; DeactivateOnDistance noTarget = null; GameObject house = null;
		Build(() =>
		{
			Level();
			MainCam(new Vector3(0f, 0f, 200f));
			GameObject group = Obj("Forest", Vector3.zero);
			// Children of the forest get 300 in place of their default active distance.
			Add<ChangeLODDistance>(group, c => c.newDistance = 300f);
			GameObject t = Obj("Tree", Vector3.zero, group);
			tree = Add<RandomTree>(t, r => { r.treeTransform = t.transform; r.treeRenderer = t.AddComponent<MeshRenderer>(); r.checkDistance = true; r.setShaderDir = false; });
			hidden = Add<LevelOfDetail>(Obj("Hut", Vector3.zero, group));
			hidden.gameObject.AddComponent<MeshRenderer>();
			// The hut is inactive when the override runs and still receives the new distance.
			hidden.gameObject.SetActive(false);
			outside = Add<LevelOfDetail>(Obj("Rock", Vector3.zero));
			outside.gameObject.AddComponent<MeshRenderer>();
			// This culler has no object to deactivate.
			noTarget = Add<DeactivateOnDistance>(Obj("Culler", Vector3.zero));
			house = Obj("House", Vector3.zero);
			Add<DeactivateObjectsOnDist>(Obj("Culler2", Vector3.zero), d => { d.objectsToDeactivate = new GameObject[] { house }; d.checkOnEnable = new bool[2]; });
		});
		Run(1.1f);
		Assert.Equal(300f, hidden.activeDistance);
		Assert.Equal(300f, tree.activeDistance);
		// The rock outside the group keeps the default distance of 100, so it is hidden from 200
		// m.
		Assert.Equal(100f, outside.activeDistance);
		Assert.True(tree.treeRenderer.enabled);
		Assert.False(outside.thisRenderer.enabled);
		hidden.gameObject.SetActive(true);
		Run(1.1f);
		// Once active, the hut shows at 200 m because it is within its 300 m range.
		Assert.True(hidden.thisRenderer.enabled);
		// The culler with no target has disabled itself.
		Assert.False(noTarget.enabled);
		Assert.True(house.activeSelf);
	}

	[Fact]
	public void CheckOnEnableWaitsForTheCameraAndTheLoad()
	{
		LevelOfDetail rock = null; GameObject hut = null, shed = null;
		Build(() =>
		{
			Level();
			// A 100 s update interval leaves only the checks made on enable and on load.
			rock = Add<LevelOfDetail>(Obj("Rock", Vector3.zero), l => { l.checkOnEnable = true; l.updateInterval = 100f; });
			rock.gameObject.AddComponent<MeshRenderer>();
			hut = Obj("Hut", Vector3.zero); shed = Obj("Shed", Vector3.zero);
			Add<DeactivateOnDistance>(Obj("Culler", Vector3.zero), d => { d.objectToDeactivate = hut; d.checkOnEnable = true; d.updateInterval = 100f; });
			Add<DeactObjectsOnDist>(Obj("Culler2", Vector3.zero), d => { d.updateInterval = 100f; d.objectsToDeactivate[0].objectToDeactivate = shed; d.objectsToDeactivate[0].checkOnEnable = true; });
		});
		GameStatus.isLoaded = true;
		// The level counts as loaded, but there is no camera yet.
		Run(0.1f);
		LevelStatus.currCamera = MainCam(new Vector3(0f, 0f, 150f)).transform;
		Run(0.1f);
		// Once a camera is registered 150 m away, everything is shown.
		Assert.True(rock.thisRenderer.enabled && hut.activeSelf && shed.activeSelf);
		GameStatus.isLoaded = false;
		Step();
		// Clearing isLoaded hides everything again on the next step.
		Assert.False(rock.thisRenderer.enabled || hut.activeSelf || shed.activeSelf);
	}

	[Fact]
	public void FightMusicOnlyInFightsAndMusicStopsInSlowMotion()
	{
		BackgroundMusic music = null, silent = null;
		// The second music object has no audio sources.
		Build(() => { music = Music(); silent = Add<BackgroundMusic>(Obj("NoSources", Vector3.zero)); });
		Run(3f);
		Assert.False(music.fightMusicSource.isPlaying);
		Assert.True(music.backMusicSource.isPlaying && music.backMusicSource.volume > 0.8f);
		// Without sources it disables itself and logs the error shown.
		Assert.False(silent.enabled);
		Assert.Contains("No AudioSource was assigned for BackgroundMusic script!", Engine.Log);
		Time.timeScale = 0.4f;
		Step();
		// Slow motion at a time scale of 0.4 stops the background music.
		Assert.False(music.backMusicSource.isPlaying);
		Time.timeScale = 1f;
		LevelStatus.fight = true;
		// Fight music has not started half a second after the fight begins.
		Run(0.5f);
		Assert.False(music.fightMusicSource.isPlaying);
		Run(2f);
		// By 2.5 s the fight music is up and the background music is down.
		Assert.True(music.fightMusicSource.isPlaying && music.fightMusicSource.volume > 0.8f && music.backMusicSource.volume < 0.1f);
	}

	static void Zone(Vector3 pos, ActionType action)
	{
		// A 4 m trigger zone named after its action, firing that action on contact.
		GameObject z = Obj(action.ToString(), pos);
		z.transform.localScale = new Vector3(4f, 4f, 4f);
		z.AddComponent<BoxCollider>().isTrigger = true;
		Add<Trigger>(z, t => { t.triggerType = TriggerType.OnCollide; t.actionType = action; });
	}

	[Fact]
	public void HouseAndCaveZonesMuffleTheDayNightAmbience()
	{
		Player player = null; AudioSource amb = null; MobileSkySystem sky = null;
		Build(() =>
		{
			Level();
			player = MakePlayer(Vector3.zero);
			amb = Ambience().GetComponent<AudioSource>();
			sky = Sky(0.5f, s => s.dayInterval = 1e6f);
			// The player starts inside the in-house zone. The other zones lie 10 m and 20 m along
			// x.
			Zone(new Vector3(0f, 1f, 0f), ActionType.InHouseOn);
			Zone(new Vector3(10f, 1f, 0f), ActionType.InHouseOff);
			Zone(new Vector3(20f, 1f, 0f), ActionType.CavesOn);
		});
		Step();
		// Indoors, the ambience is quieter but keeps playing.
		Assert.True(amb.volume < 1f && amb.isPlaying);
		player.transform.position = new Vector3(10f, 0f, 0f);
		Run(0.1f);
		// The in-house-off zone brings the ambience back to full volume.
		Assert.Equal(1f, amb.volume);
		player.transform.position = new Vector3(20f, 0f, 0f);
		Run(0.1f);
		// The caves zone turns on the sky's cave mode and muffles the ambience again.
		Assert.True(sky.caves && amb.volume < 1f);
	}
}
