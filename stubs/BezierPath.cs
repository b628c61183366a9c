// Stand-in for the BezierPath helper the paths are drawn with: a chain of cubic Bezier segments
// through the given points (control points along the neighbours' direction, reaching `scale`
// of it), sampled densely where the curve bends.
using System.Collections.Generic;
using UnityEngine;

public class BezierPath
{
	List<Vector3> points = new List<Vector3>();
	readonly List<Vector3> sampled = new List<Vector3>();
	float scale = 0.35f;

	public void Interpolate(List<Vector3> segmentPoints, float scale) {
		this.scale = scale;
		points = new List<Vector3>();
		foreach (Vector3 p in segmentPoints) {
			if (points.Count == 0 || Vector3.Distance(points[points.Count - 1], p) > 1e-4f) points.Add(p);
		}
	}

	// A new point is kept only if it lies at least minDistance from the last kept one.
	public void SamplePointsOnline(Vector3 point, float minDistance) {
		if (sampled.Count == 0 || Vector3.Distance(sampled[sampled.Count - 1], point) >= minDistance) sampled.Add(point);
	}

	// Refits the curve to the kept points, with the newest one at the given position.
	public void InterpolateOnline(Vector3 point, float scale) {
		List<Vector3> fit = new List<Vector3>(sampled);
		if (fit.Count > 1) fit[fit.Count - 1] = point; else fit.Add(point);
		Interpolate(fit, scale);
	}

	Vector3 Tangent(int i) {
		Vector3 prev = points[i > 0 ? i - 1 : i], next = points[i < points.Count - 1 ? i + 1 : i];
		return (next - prev) * (i > 0 && i < points.Count - 1 ? 0.5f : 1f);
	}

	static Vector3 Cubic(Vector3 a, Vector3 b, Vector3 c, Vector3 d, float t) {
		float u = 1 - t;
		return a * (u * u * u) + b * (3 * u * u * t) + c * (3 * u * t * t) + d * (t * t * t);
	}

	// Points along the curve from the first point to the last, split until each piece is
	// nearly straight.
	public List<Vector3> GetDrawingPoints2() {
		List<Vector3> result = new List<Vector3>();
		if (points.Count == 0) return result;
		result.Add(points[0]);
		for (int i = 0; i + 1 < points.Count; i++) {
			Vector3 a = points[i], d = points[i + 1];
			Vector3 b = a + Tangent(i) * scale, c = d - Tangent(i + 1) * scale;
			Split(a, b, c, d, 0f, 1f, a, d, result, 0);
			result.Add(d);
		}
		return result;
	}

	static void Split(Vector3 a, Vector3 b, Vector3 c, Vector3 d, float t0, float t1, Vector3 p0, Vector3 p1, List<Vector3> result, int depth) {
		float tm = (t0 + t1) * 0.5f;
		Vector3 pm = Cubic(a, b, c, d, tm);
		if (depth >= 6 || Vector3.Distance(pm, (p0 + p1) * 0.5f) < 0.01f) return;
		Split(a, b, c, d, t0, tm, p0, pm, result, depth + 1);
		result.Add(pm);
		Split(a, b, c, d, tm, t1, pm, p1, result, depth + 1);
	}
}
