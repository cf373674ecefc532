using UnityEngine;

//отрицательные очки игрока (при выполнении заданий - смерть НПС - и тд)
[System.Serializable]
public class NegativeScore {
	//число отрицательных очков при котором игра окончена (0 - игрок не может умереть)
	public int negativeScoreNeeded;
	//строка при изменении количества отрицательных очков
	public string scoreInfoText = "Friend is down!";
	//строка при смерти
	public string gameOverText = "Too many people died!";
	//при первом и следующих срабатываниях индикаторов - добавить к следующему этому числу очков
	[System.NonSerialized]
	public int currNegativeScoreNeeded;
}
