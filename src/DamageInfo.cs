using UnityEngine;

// Payload of ApplyDamage/PlayDamageAnim/Die/Detonate; receivers change it (heavyDamage), so it is a class.
public class DamageInfo {
	public float damage;
	public Vector3 direction;
	public DamageType damageType;
	public bool heavyDamage;
	public Transform fromWhom;

	public DamageInfo(float damage, Vector3 direction, DamageType damageType, bool heavyDamage, Transform fromWhom) {
		this.damage = damage;
		this.direction = direction;
		this.damageType = damageType;
		this.heavyDamage = heavyDamage;
		this.fromWhom = fromWhom;
	}
}
