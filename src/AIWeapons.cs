/*
 * Chooses one weapon from the configured list for an AI character. The chosen weapon is either
 * unparented or activated, and every other weapon is either destroyed or deactivated. When an
 * ArmIK is present, the first arm's aim target and the rest of the hierarchy are told the chosen
 * index. Selection runs from Awake only when selectWeaponOnStart is set; otherwise another
 * component must call SelectWeapon.
 */
using UnityEngine;

[System.Serializable]
[AddComponentMenu("Shooter Engine/Enemy/AI Weapons")]
public class AIWeapons : MonoBehaviour
{
    public GameObject[] weapons;
    public bool detachWeapon;
    public bool selectWeaponOnStart;
    public int weaponIndex;
    public bool selectRandomWeapon;
    [HideInInspector]
    public UniversalGun[] universalWeapons;

    ArmIK armIK;
    int randomIndex = -1;

    void Awake()
    {
        armIK = GetComponent<ArmIK>();

        // Parallel to weapons, index for index. Entries whose weapon has no UniversalGun child
        // stay null, which is why the aim-target step checks for null.
        universalWeapons = new UniversalGun[weapons.Length];
        for (int i = 0; i < weapons.Length; i++)
            if (weapons[i].GetComponentInChildren<UniversalGun>() != null)
                universalWeapons[i] = weapons[i].GetComponentInChildren<UniversalGun>();

        if (selectWeaponOnStart)
            SelectWeapon(weaponIndex);
    }

    public void SelectWeapon(int index)
    {
        if (selectRandomWeapon)
        {
            // The random pick is made once and cached, so later calls ignore the passed index and
            // keep the same weapon. Integer Random.Range excludes the maximum, so three weapons
            // yield 0, 1 or 2.
            if (randomIndex == -1)
                randomIndex = Random.Range(0, weapons.Length);
            weaponIndex = randomIndex;
        }
        else
            weaponIndex = index;

        for (int i = 0; i < weapons.Length; i++)
        {
            if (i == weaponIndex)
            {
                // When detaching, the chosen weapon leaves its parent and the others are destroyed
                // rather than hidden, so a later call cannot switch back to them.
                if (detachWeapon)
                    weapons[i].transform.parent = null;
                else
                    weapons[i].SetActive(true);
            }
            else
            {
                if (detachWeapon)
                    DestroyObject(weapons[i]);
                else
                    weapons[i].SetActive(false);
            }
        }

        if (armIK != null)
        {
            if (universalWeapons[weaponIndex] != null && universalWeapons[weaponIndex].leftArmPos != null)
                armIK.arms[0].aimWeapon = universalWeapons[weaponIndex].leftArmPos;

            // DontRequireReceiver keeps the broadcast from logging errors when nothing in the
            // hierarchy handles SetWeapon.
            transform.root.BroadcastMessage("SetWeapon", weaponIndex, SendMessageOptions.DontRequireReceiver);
        }
    }
}
