using UnityEngine;

//заложники
[System.Serializable]
public class Hostages {
	//если игрок не достал до заложника на такую дистанцию - SuperEnemyAi сбрасывает его целью
	public float hostagesPlayerLostDist = 30.0f;
	//каждый заложник хочет оставаться в этом радиусе от игрока
	public float hostagesMinDistToPlayer = 5.0f;
	//каждый заложник хочет оставаться в этом радиусе от игрока
	public float hostagesMaxDistToPlayer = 10.0f;
	//если игрок не достал до спасенного заложника на такую дистанцию - заложник пропадёт
	public float savedPlayerLostDist = 2.0f;
	//каждый спасенный заложник хочет оставаться в этом радиусе от игрока
	public float savedMinDistToPlayer = 2.0f;
	//каждый спасенный заложник хочет оставаться в этом радиусе от игрока
	public float savedMaxDistToPlayer = 2.0f;
	//игрок получит столько денег за спасения заложника
	public int savedHostageReward = 250;
}
