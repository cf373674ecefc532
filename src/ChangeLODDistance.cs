using UnityEngine;
using UnityScript.Lang;

[System.Serializable]
[AddComponentMenu("Shooter Engine/Misc/Change LOD Distance")]
public class ChangeLODDistance : MonoBehaviour
{
	public float newDistance;

	private LevelOfDetail[] lods;

	private RandomTree[] trees;

	public ChangeLODDistance()
	{
		newDistance = 500f;
	}

	public virtual void Awake()
	{
		// Includes inactive children, so disabled LOD objects also get the new distance.
		lods = ((Component)this).gameObject.GetComponentsInChildren<LevelOfDetail>(true);
		trees = ((Component)this).gameObject.GetComponentsInChildren<RandomTree>(true);
		ChangeLOD();
	}

	/// <summary>
	/// Can be called again after changing newDistance; it covers only objects found in Awake.
	/// </summary>
	public virtual void ChangeLOD()
	{
		LevelOfDetail levelOfDetail;
		RandomTree randomTree;
		int num = 0;
		LevelOfDetail[] levelOfDetails = lods;
		int length = ((System.Array)levelOfDetails).Length;
		while (num < length)
		{
			levelOfDetail = levelOfDetails[num];
			levelOfDetail.activeDistance = newDistance;
			num++;
		}
		int num1 = 0;
		RandomTree[] randomTrees = trees;
		int length1 = ((System.Array)randomTrees).Length;
		while (num1 < length1)
		{
			randomTree = randomTrees[num1];
			randomTree.activeDistance = newDistance;
			num1++;
		}
	}

	public virtual void Main()
    {
    }
}
