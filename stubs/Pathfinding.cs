// Stand-in for the A* pathfinding plug-in's Seeker and Path. There is no navigation graph here:
// a path request is answered with the straight segment from start to end.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public delegate void OnPathDelegate(Path p);

	public class Path
	{
		public bool error;
		public List<Vector3> vectorPath = new List<Vector3>();
	}

	public class Seeker : MonoBehaviour
	{
		public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback) {
			Path p = new Path();
			p.vectorPath.Add(start);
			p.vectorPath.Add(end);
			if (callback != null) callback(p);
			return p;
		}
	}
}
