/*
 * On Awake, collects every LevelOfDetail and RandomTree under this object, inactive ones included,
 * and sets each one's activeDistance to newDistance.
 */
using UnityEngine;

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
		lods = this.gameObject.GetComponentsInChildren<LevelOfDetail>(true);
		trees = this.gameObject.GetComponentsInChildren<RandomTree>(true);
		ChangeLOD();
	}

	/// <summary>
	/// Works only on the lists gathered in Awake, so children added after that keep their own
	/// distance.
	/// </summary>
	public virtual void ChangeLOD()
	{
		LevelOfDetail levelOfDetail;
		RandomTree randomTree;
		int lodIndex = 0;
		LevelOfDetail[] levelOfDetails = lods;
		int lodCount = levelOfDetails.Length;
		while (lodIndex < lodCount)
		{
			levelOfDetail = levelOfDetails[lodIndex];
			levelOfDetail.activeDistance = newDistance;
			lodIndex++;
		}
		int treeIndex = 0;
		RandomTree[] randomTrees = trees;
		int treeCount = randomTrees.Length;
		while (treeIndex < treeCount)
		{
			randomTree = randomTrees[treeIndex];
			randomTree.activeDistance = newDistance;
			treeIndex++;
		}
	}
}
