/*
 * Tracks the health of a damageable object and runs its destruction. ApplyDamage lowers hitPoints.
 * A hit that lands in the brokenPoints band marks the object broken, starts its effects and crew,
 * and broadcasts DelayedDetonate after brokenDelay. A lethal hit broadcasts DelayedDetonate at
 * once. DelayedDetonate plays the death clip, waits detonationDelay and sends Detonate, which
 * updates counters and score, spawns the explosion, hands the object back to Spawner and can pose
 * a deadReplacement through CopyTransformsRecurse. OnEnable clears isDead and crewSpawned so a
 * pooled object can live again.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
[AddComponentMenu("Shooter Engine/Enemy/Damage Receiver")]
public class DamageReceiver : MonoBehaviour
{
    public float maximumHitPoints = 100.0f;
    public float hitPoints = 100.0f;
    public float brokenPoints = 10.0f;
    public GameObject brokenParticleEffect;
    public AudioClip brokenSound;
    public float brokenDelay = 10.0f;
    public float detonationDelay = 0.0f;
    public AudioClip dieSound;
    public Transform explosion;
    public float crewSpawnDelay = 3.0f;
    public Vector3[] crewSpawnPoints;
    public Transform[] crewPrefabs;
    public Transform deadReplacement;
    public bool detachChildren = true;
    public bool isEnemy = true;
    public bool isBoss = false;
    public int score = 0;
    public bool showScoreInfo = false;

    [System.NonSerialized]
    public bool isDead = false;
    [System.NonSerialized]
    public bool broken = false;
    [System.NonSerialized]
    public GameObject respawnObject;

    Transform t;
    Collider col;
    AudioSource[] aus;
    bool crewSpawned = false;
    int weaponIndex = -1;
    float vol = 0.0f;

    public virtual void OnEnable()
    {
        // Pooled objects are re-enabled after death, so health, the broken state and the crew are
        // restored only when the previous life ended.
        if (isDead)
        {
            hitPoints = maximumHitPoints;
            isDead = false;
            broken = false;
            crewSpawned = false;
        }

        // On the first enable OnEnable runs before Start, so aus is not yet cached and t being
        // null tells that case apart.
        if (t != null)
        {
            for (int i = 0, n = aus.Length; i < n; ++i)
                aus[i].pitch = 1.0f;
        }
    }

    public virtual void Start()
    {
        t = transform;
        col = GetComponent<Collider>();
        aus = GetComponentsInChildren<AudioSource>(true);
        if (GetComponent<AudioSource>() != null)//receiver doesn't always have an audio source
            vol = GetComponent<AudioSource>().volume;
    }

    public virtual IEnumerator ApplyDamage(DamageInfo damageInfo)
    {
        if (hitPoints <= 0 || isDead) //already soaken. Got already enough points to soak.
            yield break;

        // With 100 hit points and brokenPoints 10, a 95 damage hit leaves 5 and the object breaks,
        // while a 100 damage hit leaves 0 and takes the lethal branch without ever breaking. A
        // broken object hit again but still above 0 matches neither branch.
        hitPoints -= damageInfo.damage;
        //we're not broken and welp, it's about time
        if (!broken && hitPoints > 0 && hitPoints <= brokenPoints)
        {
            broken = true;
            if (GetComponent<AudioSource>() != null && brokenSound != null)
                GetComponent<AudioSource>().PlayOneShot(brokenSound, vol);
            if (brokenParticleEffect != null)
            {
                var childEmitters = brokenParticleEffect.GetComponentsInChildren<ParticleSystem>();
                for (int i = 0, n = childEmitters.Length; i < n; ++i)
                    childEmitters[i].Play(false);
            }
            // Crew reads crewSpawnPoints with the same index as crewPrefabs, so it needs at least
            // as many points as prefabs.
            if (crewPrefabs.Length > 0)
                StartCoroutine(Crew(damageInfo.fromWhom));
            if (brokenDelay > 0)
            {
                yield return new WaitForSeconds(brokenDelay);
                // The broken timer can fire after a lethal hit has already broadcast
                // DelayedDetonate, so Detonate's isDead check is what stops a second death.
                BroadcastMessage("DelayedDetonate");
            }
        }
        else if (hitPoints <= 0)
        {
            if (damageInfo.fromWhom != null)
                SendMessage("DamageEnemy", damageInfo.fromWhom, SendMessageOptions.DontRequireReceiver);
            BroadcastMessage("DelayedDetonate");
        }
    }

    public virtual IEnumerator Crew(Transform fromWhom)
    {
        BroadcastMessage("Disable", SendMessageOptions.DontRequireReceiver);
        if (crewSpawnDelay > 0)
            yield return new WaitForSeconds(crewSpawnDelay);
        for (int i = 0; i < crewPrefabs.Length; i++)
        {
            // A count of 0 means no cap. With maxEnemies 5 and 5 enemies alive, each enemy or boss
            // crew prefab is skipped, but the loop still goes on.
            if ((isEnemy || isBoss) &&
                LevelStatus.maxEnemies > 0 &&
                LevelStatus.enemyAliveCount >= LevelStatus.maxEnemies)
                continue;
            if (!isEnemy && !isBoss &&
                LevelStatus.maxFriends > 0 &&
                LevelStatus.friendAliveCount >= LevelStatus.maxFriends)
                continue;

            // Each spawn point is a local offset, turned into world space by this object's
            // transform.
            var enemy = Spawner.Spawn(crewPrefabs[i].gameObject, t.TransformPoint(crewSpawnPoints[i]), Quaternion.identity);
            if (fromWhom != null)
                enemy.SendMessage("SetEnemy", fromWhom, SendMessageOptions.DontRequireReceiver);
            if (respawnObject != null)
                respawnObject.SendMessage("AddEnemy", enemy, SendMessageOptions.DontRequireReceiver);
        }
        // This is set even when every prefab was skipped, so Detonate will not spawn the crew a
        // second time.
        crewSpawned = true;
    }

    public virtual IEnumerator DelayedDetonate()
    {
        // The clip plays at this position with a pitch between 0.9 and 1.1, using the volume read
        // in Start.
        if (GetComponent<AudioSource>() != null && dieSound != null)
            //specify an audioclip because the parent object may not have one itself.
            LevelStatus.PlayAudioClip(dieSound, 1.0f, Random.Range(0.9f, 1.1f), t.position, vol);

        if (detonationDelay > 0)
            yield return new WaitForSeconds(detonationDelay);
        SendMessage("Detonate");
    }

    public virtual void Detonate()
    {
        if (isDead) return;

        isDead = true;

        if (respawnObject != null)
            respawnObject.SendMessage("RemoveEnemy", gameObject, SendMessageOptions.DontRequireReceiver);

        // Counters rise only once per life, because of the isDead guard above.
        if (isEnemy) GameStatus.enemiesKilled += 1;
        if (isBoss) GameStatus.bossesKilled += 1;
        if (LevelStatus.player != null) LevelStatus.player.levelStateMachine.LevelScore(score, showScoreInfo);

        if (explosion != null)
        {
            Spawner.Spawn(explosion.gameObject, t.position, t.rotation);

            if (!crewSpawned && crewPrefabs.Length > 0)
            {
                // Crew reads the delay before its first wait, so the set delay is back for a later life.
                float delay = crewSpawnDelay;
                // With no delay, Crew has no wait and its whole spawn loop runs inside
                // StartCoroutine, so it ends before Spawner.Destroy below. The crew gets no target
                // here.
                crewSpawnDelay = 0;
                StartCoroutine(Crew(null));
                crewSpawnDelay = delay;
            }
        }

        if (brokenParticleEffect != null)
        {
            var childEmitters = brokenParticleEffect.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0, n = childEmitters.Length; i < n; ++i)
                childEmitters[i].Stop(false, ParticleSystemStopBehavior.StopEmitting);
        }
        Spawner.Destroy(gameObject);

        if (deadReplacement != null)
        {
            var go = Spawner.Spawn(deadReplacement.gameObject, t.position, t.rotation);
            var newt = go.transform;
            // Parts are matched by child name, so the replacement starts in this object's current
            // pose.
            CopyTransformsRecurse(t, newt);
            newt.DetachChildren();
            // weaponIndex is -1 unless SetWeapon was called.
            newt.BroadcastMessage("SelectWeapon", weaponIndex, SendMessageOptions.DontRequireReceiver);
        }
    }

    public virtual void SetRespawn(GameObject respawn)
    {
        respawnObject = respawn;
    }

    public virtual void CopyTransformsRecurse(Transform src, Transform dst)
    {
        var dstCollider = dst.GetComponent<Collider>();
        if (dstCollider != null)
        {
            // Collisions with this object's collider are turned off only for source parts active
            // in the hierarchy.
            if (col != null && src.gameObject.activeInHierarchy)
                Physics.IgnoreCollision(dstCollider, col);
            if (dstCollider.attachedRigidbody != null)
            {
                // A zero depenetration speed keeps overlapping replacement parts from being pushed
                // apart.
                dstCollider.attachedRigidbody.maxDepenetrationVelocity = 0;

                var joint = dst.GetComponent<CharacterJoint>();
                if (joint != null)
                {
                    joint.enablePreprocessing = false;
                    joint.enableProjection = true;
                }
            }
        }

        dst.position = src.position;
        dst.rotation = src.rotation;

        // Destination children with no same-named source child keep their spawned pose.
        for (int i = 0; i < dst.childCount; ++i)
        {
            var dstChild = dst.GetChild(i);
            var srcChild = src.Find(dstChild.name);
            if (srcChild != null)
                CopyTransformsRecurse(srcChild, dstChild);
            // This runs after the recursion so grandchildren are posed before they are detached.
            // Only grandchildren leave, so dst.childCount and the loop index stay valid. Children
            // holding any particle system keep their hierarchy.
            if (detachChildren && dstChild.GetComponentInChildren<ParticleSystem>() == null)
                dstChild.DetachChildren();
        }
    }

    public virtual void SetWeapon(int index)
    {
        weaponIndex = index;
    }
}
