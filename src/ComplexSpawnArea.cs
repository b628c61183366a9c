/*
 * Picks a weighted random spawn point and returns the between-area at the same index as the chosen
 * area.
 */
using UnityEngine;

public class ComplexSpawnArea : BetweenPointCube {
	public BetweenPointCube[] betweenAreas;
	
	public BetweenPointCube getRandomPointAndBetweenArea(float height, out Vector3 pos) {
		int index = 0;
		pos = getRandomPoint(height, out index);
		return betweenAreas[index];
	}


}
