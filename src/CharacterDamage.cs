/*
 * Tracks a character's hit points, lowering them on hits and while drowning, raising them by
 * regeneration, and running death, corpse replacement and respawn. Each frame Update reads water
 * state from a child WaterInteractions or the level's underwater script, passes it to the
 * footprints component, then calls UnderwaterDamage. ApplyDamage and UnderwaterDamage both send
 * "Detonate" once hitPoints reaches zero, and the isDead flag makes Detonate run its death
 * handling once. Detonate either destroys the object or hides it with HideCharacter, moves it to
 * the current respawn point, waits and restores it. gotHitTimer is shared by pain and gasp sounds
 * so a new one waits for the last.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

[Serializable]
[AddComponentMenu("Shooter Engine/Enemy/Character Damage")]
public class CharacterDamage : MonoBehaviour
{
    /// <summary>
    /// Ceiling for hitPoints; the 30% heavy-damage and 20% big-gasp thresholds are fractions of it.
    /// </summary>
    public float maximumHitPoints = 100f;
    /// <summary>
    /// Every change below clamps this to the range 0 to maximumHitPoints.
    /// </summary>
    public float hitPoints = 100f;
    public bool regenerateHealth = true;
    /// <summary>
    /// Hit points gained per second, so at 2 one second of regeneration adds 2.
    /// </summary>
    public float regeneratingSpeed = 2f;
    public bool underwaterDamage = true;
    /// <summary>
    /// Seconds spent underwater before drowning damage replaces regeneration.
    /// </summary>
    public float maxUnderwaterTime = 30f;
    /// <summary>
    /// Hit points lost per second once drowning, so at 5 a full 100 lasts 20 seconds.
    /// </summary>
    public float underwaterDamageSpeed = 5f;
    public Transform deadReplacement;
    public bool isRagdoll = true;
    public AudioClip painLittle;
    public AudioClip painBig;
    public AudioClip gaspLittle;
    public AudioClip gaspBig;
    /// <summary>
    /// One clip is picked at random at death; an empty array plays nothing.
    /// </summary>
    public AudioClip[] dieSound;
    public bool respawn = false;
    public float respawnTime = 5f;
    /// <summary>
    /// Decremented on each death while respawn is on; the death that brings it to 0 destroys the
    /// object.
    /// </summary>
    public int lives = 5;
    public bool isEnemy = true;
    public bool isBoss = false;
    public int score = 0;
    public bool showScoreInfo = false;
    [NonSerialized]
    public WaterInteractions waterScript;
    [NonSerialized]
    public FootPrints footprintsScript;
    [NonSerialized]
    public bool inWater;
    [NonSerialized]
    public bool underWater;
    [NonSerialized]
    public float waterLevel = -10000f;
    [NonSerialized]
    public bool isDead;
    /// <summary>
    /// Seconds Detonate waits after sending PlayDamageAnim before disabling the controller and
    /// spawning the corpse.
    /// </summary>
    [NonSerialized]
    public float deathTime;
    /// <summary>
    /// Set through SetRespawn and told "RemoveEnemy" when this death is final.
    /// </summary>
    [NonSerialized]
    public GameObject respawnObject;
    /// <summary>
    /// Stays -1 until SetWeapon runs; sent as "SelectWeapon" to the corpse and to this object after
    /// respawn.
    /// </summary>
    [NonSerialized]
    public int weaponIndex = -1;
    Transform t;
    Collider col;
    CharacterController controller;
    AudioSource au;
    AudioSource[] aus;
    /// <summary>
    /// Filled only when hiding, so unhiding re-enables the same behaviours that were disabled.
    /// </summary>
    Behaviour[] coms;
    /// <summary>
    /// Seconds spent continuously underwater, growing only up to maxUnderwaterTime and reset on
    /// surfacing.
    /// </summary>
    float underwaterTimer;
    /// <summary>
    /// Time before which no pain or gasp sound starts; -1 lets the first one play at once.
    /// </summary>
    float gotHitTimer = -1f;
    /// <summary>
    /// Original volume of the main audio source, used for every one-shot this component plays.
    /// </summary>
    float vol;

    public virtual void Awake()
    {
        controller = GetComponent<CharacterController>();
        waterScript = GetComponentInChildren(typeof(WaterInteractions)) as WaterInteractions;
        footprintsScript = GetComponentInChildren(typeof(FootPrints)) as FootPrints;
        au = GetComponent<AudioSource>();
        // Passing true also collects sources on inactive children, so OnEnable can reset their
        // pitch too.
        aus = GetComponentsInChildren<AudioSource>(true);
        if (au != null) vol = au.volume;
    }

    public virtual void OnEnable()
    {
        t = transform;
        col = GetComponent<Collider>();
        // Re-enabling an object that died restores full health and the collisions Detonate turned
        // off.
        if (isDead)
        {
            hitPoints = maximumHitPoints;
            if (controller != null)
            {
                controller.detectCollisions = true;
                if (LevelStatus.player != null) Physics.IgnoreCollision(LevelStatus.player.col, col, false);
            }
            isDead = false;
        }
        if (controller != null)
        {
            // The pitch reset only runs for characters with a CharacterController.
            foreach (AudioSource source in aus) source.pitch = 1f;
        }
    }

    public virtual void Update()
    {
        if (waterScript != null)
        {
            inWater = waterScript.inWater;
            underWater = waterScript.underWater;
            waterLevel = waterScript.waterLevel;
        }
        else if (LevelStatus.underwaterScript != null)
        {
            // Without a controller, both inWater and underWater compare only the pivot height, so
            // they are equal.
            inWater = t.position.y < LevelStatus.underwaterScript.waterLevel;
            // Underwater means the controller's top (position.y + half height + center.y) is below
            // the level's water line; without a controller, as in water, only the pivot is compared.
            underWater = t.position.y + (controller != null ? controller.height * 0.5f + controller.center.y : 0f) < LevelStatus.underwaterScript.waterLevel;
            waterLevel = LevelStatus.underwaterScript.waterLevel;
        }

        if (footprintsScript != null)
        {
            footprintsScript.inWater = inWater;
            footprintsScript.underWater = underWater;
        }

        // Called when only regeneration is on too, since UnderwaterDamage also handles healing.
        if (regenerateHealth || underwaterDamage) UnderwaterDamage();
    }

    public virtual void ApplyDamage(DamageInfo damageInfo)
    {
        // Hits on a dead or zero-health character are ignored, so Detonate is not sent twice from
        // here.
        if (hitPoints <= 0 || isDead) return;
        hitPoints -= damageInfo.damage;
        // Clamping also stops a negative damage value from healing past the maximum.
        hitPoints = Mathf.Clamp(hitPoints, 0, maximumHitPoints);
        if (damageInfo.fromWhom != null) SendMessage("DamageEnemy", damageInfo.fromWhom, SendMessageOptions.DontRequireReceiver);
        if (hitPoints <= 0)
        {
            SendMessage("Detonate", damageInfo);
            return;
        }
        // With a maximum of 100, a hit of 35 or any hit leaving fewer than 30 points counts as
        // heavy; heavyDamage is then read by PlayDamageAnim receivers.
        if (hitPoints < maximumHitPoints * 0.3f || damageInfo.damage > maximumHitPoints * 0.3f)
        {
            damageInfo.heavyDamage = true;
            if (painBig != null && Time.time > gotHitTimer)
            {
                // Stop cuts whatever the main source is playing so the pain sound is heard alone.
                au.Stop();
                au.PlayOneShot(painBig, vol);
                gotHitTimer = Time.time + painBig.length;
            }
        }
        else
        {
            damageInfo.heavyDamage = false;
            if (painLittle != null && Time.time > gotHitTimer)
            {
                au.Stop();
                au.PlayOneShot(painLittle, vol);
                gotHitTimer = Time.time + painLittle.length;
            }
        }
        // Only directional hits trigger the damage animation.
        if (damageInfo.direction != Vector3.zero) SendMessage("PlayDamageAnim", damageInfo, SendMessageOptions.DontRequireReceiver);
    }

    public virtual void UnderwaterDamage()
    {
        if (hitPoints <= 0 || isDead) return;
        // Health regenerates while air remains or on the surface; with a 30 second limit, the
        // first 30 seconds underwater still heal.
        if (regenerateHealth && (underwaterTimer < maxUnderwaterTime || underWater == false))
        {
            hitPoints += Time.deltaTime * regeneratingSpeed;
            hitPoints = Mathf.Clamp(hitPoints, 0, maximumHitPoints);
        }
        else if (underwaterDamage && underWater && underwaterTimer >= maxUnderwaterTime)
        {
            hitPoints -= Time.deltaTime * underwaterDamageSpeed;
            hitPoints = Mathf.Clamp(hitPoints, 0, maximumHitPoints);
            if (gaspBig != null && gaspLittle != null && Time.time > gotHitTimer)
            {
                if (hitPoints < maximumHitPoints * 0.2f)
                {
                    au.PlayOneShot(gaspBig, vol);
                    // Next gasp waits a random two to three clip lengths, so gasps are spaced out.
                    gotHitTimer = Time.time + UnityEngine.Random.Range(gaspBig.length * 2, gaspBig.length * 3);
                }
                else
                {
                    au.PlayOneShot(gaspLittle, vol);
                    gotHitTimer = Time.time + UnityEngine.Random.Range(gaspLittle.length * 2, gaspLittle.length * 3);
                }
            }
            SendMessage("Danger", SendMessageOptions.DontRequireReceiver);
            // A drowning death is sent as Water damage with no direction, so a ragdoll character
            // skips the death animation.
            if (hitPoints <= 0) SendMessage("Detonate", new DamageInfo(0, Vector3.zero, DamageType.Water, true, null));
        }
        
        // With underwaterDamage off the timer stays 0, so regeneration is never blocked.
        if (underwaterDamage && underWater && underwaterTimer < maxUnderwaterTime) underwaterTimer += Time.deltaTime;
        else if (underwaterDamage && !underWater) underwaterTimer = 0;
    }

    public virtual IEnumerator Detonate(DamageInfo damageInfo)
    {
        Quaternion rotation;
        Vector3 rotationEuler;
        float distance;
        float respawnY;
        // isDead stays true through the whole sequence, so a second Detonate while dying does
        // nothing.
        if (!isDead)
        {
            isDead = true;
            // The spawner is told the enemy is gone when it will not return: no respawn, or lives
            // of 1 or fewer, since that death brings lives to 0.
            if (respawnObject != null && (!respawn || lives <= 1))
                respawnObject.SendMessage("RemoveEnemy", gameObject, SendMessageOptions.DontRequireReceiver);

            if (isEnemy) GameStatus.enemiesKilled++;
            if (isBoss) GameStatus.bossesKilled++;
            if (LevelStatus.player != null) LevelStatus.player.levelStateMachine.LevelScore(score, showScoreInfo);
            // Pitch varies randomly between 0.9 and 1.1 for each death.
            if (dieSound.Length != 0) LevelStatus.PlayAudioClip(dieSound[UnityEngine.Random.Range(0, dieSound.Length)], 1f, UnityEngine.Random.Range(0.9f, 1.1f), t.position, vol);
            
            // The death animation plays and is waited out for non-ragdoll characters and for
            // directional non-explosion deaths; otherwise the corpse spawns at once.
            if ((damageInfo.damageType != DamageType.Explosion && damageInfo.direction != Vector3.zero) || !isRagdoll)
            {
                SendMessage("PlayDamageAnim", damageInfo, SendMessageOptions.DontRequireReceiver);
                yield return new WaitForSeconds(deathTime);
            }

            if (LevelStatus.player != null) Physics.IgnoreCollision(LevelStatus.player.col, col);
            if (controller != null)
            {
                controller.detectCollisions = false;
                controller.enabled = false;
            }
            if (deadReplacement != null)
            {
                Transform dr = Spawner.Spawn(deadReplacement.gameObject, t.position, t.rotation).GetComponent<Transform>();
                // Copies the live pose onto the corpse so the ragdoll starts where the character
                // stood.
                CopyTransformsRecurse(t, dr);
                dr.BroadcastMessage("SelectWeapon", weaponIndex, SendMessageOptions.DontRequireReceiver);
            }
            if (respawn)
            {
                lives--;
                if (lives <= 0)
                {
                    Spawner.Destroy(gameObject);
                    yield break;
                }
                HideCharacter(true);
                // Only the respawn point's yaw is taken; pitch and roll of the character are kept.
                t.position = Respawn.currentRespawn.transform.position;
                respawnY = Respawn.currentRespawn.transform.rotation.eulerAngles.y;
                rotation = t.rotation;
                rotationEuler = rotation.eulerAngles;
                rotationEuler.y = respawnY;
                rotation.eulerAngles = rotationEuler;
                t.rotation = rotation;
                yield return new WaitForSeconds(respawnTime);
                if (controller != null) controller.enabled = true;
                if (LevelStatus.player != null)
                {
                    // Collision with the player stays off until the player is at least 1 unit
                    // away, so the respawned body does not push against the player.
                    Physics.IgnoreCollision(LevelStatus.player.col, col, true);
                    distance = Vector3.Distance(t.position, LevelStatus.player.playerTransform.root.position);
                    while (distance < 1f)
                    {
                        distance = Vector3.Distance(t.position, LevelStatus.player.playerTransform.root.position);
                        yield return null;
                    }
                    Physics.IgnoreCollision(LevelStatus.player.col, col, false);
                }
                HideCharacter(false);
                if (controller != null) controller.detectCollisions = true;
                hitPoints = maximumHitPoints;
                SendMessage("IsDead", SendMessageOptions.DontRequireReceiver);
                BroadcastMessage("SelectWeapon", weaponIndex, SendMessageOptions.DontRequireReceiver);
                // Runs the respawn point's effect coroutine on this component.
                StartCoroutine(Respawn.currentRespawn.FireEffect());
                isDead = false;
                yield break;
            }
            Spawner.Destroy(gameObject);
        }
    }

    public virtual void SetRespawn(GameObject respawn)
    {
        respawnObject = respawn;
    }

    /// <summary>
    /// Ignores collisions with the player and Friend or Enemy roots standing within 1 unit
    /// horizontally (heights are flattened), then rechecks every 0.3 seconds and restores collision
    /// once each is more than 1 unit away or gone.
    /// </summary>
    public virtual IEnumerator CheckCollisions()
    {
        Vector3 position;
        Vector3 nearPosition;
        List<Transform> roots = new List<Transform>();
        List<Transform> nearRoots = new List<Transform>();
        if (LevelStatus.player != null) roots.Add(LevelStatus.player.playerTransform.root);
        foreach (GameObject friend in GameObject.FindGameObjectsWithTag("Friend")) roots.Add(friend.transform.root);
        foreach (GameObject enemy in GameObject.FindGameObjectsWithTag("Enemy")) roots.Add(enemy.transform.root);
        if (roots.Count == 0) yield break;
        for (int i = 0; i < roots.Count; i++)
        {
            if (roots[i] != t && roots[i].GetComponent<Collider>() != null)
            {
                position = roots[i].position;
                position.y = t.position.y;
                if (Vector3.Distance(t.position, position) <= 1f)
                {
                    Physics.IgnoreCollision(roots[i].GetComponent<Collider>(), col, true);
                    nearRoots.Add(roots[i]);
                }
            }
        }
        if (nearRoots.Count == 0) yield break;
        while (nearRoots.Count > 0)
        {
            for (int i = 0; i < nearRoots.Count; i++)
            {
                if (nearRoots[i] != null)
                {
                    nearPosition = nearRoots[i].position;
                    nearPosition.y = t.position.y;
                    if (Vector3.Distance(t.position, nearPosition) > 1f)
                    {
                        if (nearRoots[i].gameObject.activeSelf) Physics.IgnoreCollision(nearRoots[i].GetComponent<Collider>(), col, false);
                        nearRoots.RemoveAt(i);
                    }
                }
                else nearRoots.RemoveAt(i);
            }
            yield return new WaitForSeconds(0.3f);
        }
    }

    public virtual void HideCharacter(bool hide)
    {
        // Components are gathered only when hiding; calling with false before any hide leaves coms
        // unset.
        if (hide == true) coms = GetComponents<Behaviour>();
        foreach (Behaviour behaviour in coms) if (behaviour != this) behaviour.enabled = !hide;
        // Direct children are deactivated or reactivated along with the behaviours.
        for (int i = 0; i < t.childCount; i++) t.GetChild(i).gameObject.SetActive(!hide);
    }

    /// <summary>
    /// Walks the corpse hierarchy, matching each child by name among the source's direct children,
    /// and copies position, rotation, visibility and material.
    /// </summary>
    public virtual void CopyTransformsRecurse(Transform src, Transform dst)
    {
        Collider collider = dst.GetComponent<Collider>();
        if (collider != null)
        {
            // Corpse parts ignore the character's own collider, since the hidden character stays
            // in place.
            if (src.gameObject.activeInHierarchy) Physics.IgnoreCollision(collider, col);
            if (collider.attachedRigidbody != null)
            {
                collider.attachedRigidbody.maxDepenetrationVelocity = 0f;
                // Bodies are made kinematic while teleported, then made dynamic again so the
                // ragdoll falls from the copied pose.
                collider.attachedRigidbody.isKinematic = true;
                CharacterJoint characterJoint = dst.GetComponent<CharacterJoint>();
                if (characterJoint != null)
                {
                    characterJoint.enablePreprocessing = false;
                    characterJoint.enableProjection = true;
                }
            }
        }
        dst.position = src.position;
        dst.rotation = src.rotation;
        if (collider != null && collider.attachedRigidbody != null) collider.attachedRigidbody.isKinematic = false;
        if (dst.GetComponent<Renderer>() != null)
        {
            // Parts inactive on the character are hidden on the corpse too.
            if (!src.gameObject.activeSelf) dst.gameObject.SetActive(false);
            else if (src.GetComponent<Renderer>() != null) dst.GetComponent<Renderer>().material = src.GetComponent<Renderer>().material;
        }
        for (int i = 0; i < dst.childCount; i++)
        {
            Transform dstChild = dst.GetChild(i);
            Transform srcChild = src.Find(dstChild.name);
            if (srcChild != null) CopyTransformsRecurse(srcChild, dstChild);
        }
    }

    public virtual void SetWeapon(int index)
    {
        weaponIndex = index;
    }
}
