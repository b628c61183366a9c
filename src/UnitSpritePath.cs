/*
 * Draws a unit's movement path as a row of sprites spaced spriteDeltaDistance apart, with an
 * optional ending marker at the newest point. The path is built through initFirstSegment followed
 * by addPathPosition for each new point, or through fillWithPoints over the base's vertices. These
 * share the accumulated length, the last point and the last sprite position. Direction comes from
 * the last two points more than tangentCalculationQuantum apart. Sprites and marker are raised by
 * segmentPlaceDelta only after their positions are recorded, so spacing is measured on the path
 * itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitSpritePath : UnitMovePath {
	public GameObject lineSpritePrefab;
	public GameObject lineEndingPrefab;
	public float spriteDeltaDistance;
	protected GameObject lineEnding;

	/// <summary>
	/// Path length walked since the last sprite. Each sprite consumes spriteDeltaDistance of it,
	/// and the rest carries over.
	/// </summary>
	protected float lengthFromPreviousSegment;
	protected Vector3 prevCreatedSegmentPosition;
	protected Vector3 prevPos;
	protected Vector3 prevTangentVectorCalculation;
	protected Vector3 nextTangentVectorCalculation;
	protected Vector3 segmentPlaceDelta = new Vector3(0.0f, 0.2f, 0.0f);
	/// <summary>
	/// Points closer than this to the last tangent point do not move the tangent, so tiny steps
	/// cannot yield a near-zero direction.
	/// </summary>
	protected float tangentCalculationQuantum = 1.0f/1000;

	public override void addPathPosition(Vector3 position) {
		base.addPathPosition(position);
		if (lineEnding != null) {
            lineEnding.transform.position = position;
		}
		lengthFromPreviousSegment += Vector3.Distance(position,prevPos);
		
		if (Vector3.Distance(position,nextTangentVectorCalculation) > tangentCalculationQuantum) {
			prevTangentVectorCalculation = nextTangentVectorCalculation;
			nextTangentVectorCalculation = position;
		}
		if (lineEnding != null) {
			applyRotationForElement(lineEnding,prevTangentVectorCalculation,nextTangentVectorCalculation);
		}
		
		// At most one sprite is placed per call. Example: with spacing 1 and 1.3 accumulated, one
		// sprite is placed and 0.3 carries to the next call.
		if (lengthFromPreviousSegment >= spriteDeltaDistance) {
			GameObject pathSegment = (GameObject)Object.Instantiate(lineSpritePrefab);
			pathSegment.transform.parent = transform;
			
			Vector3 toPrev = prevPos - prevCreatedSegmentPosition;
			Vector3 currentPos = position - prevCreatedSegmentPosition;
			// Direction is the average of the offsets from the last sprite to the previous and
			// current points. Example: last sprite (0,0,0), prevPos (0.8,0,0) and position
			// (1.2,0,0.2) average to (1,0,0.1), placing the sprite near (0.995,0,0.1).
			currentPos = 0.5f * (currentPos + toPrev);
			Vector3 newSegmentPos = prevCreatedSegmentPosition + currentPos.normalized * spriteDeltaDistance;
			pathSegment.transform.position = newSegmentPos;
			
			applyRotationForElement(pathSegment,prevTangentVectorCalculation,nextTangentVectorCalculation);
			
			lengthFromPreviousSegment -= spriteDeltaDistance;
			prevCreatedSegmentPosition = pathSegment.transform.position;
			pathSegment.transform.position += segmentPlaceDelta;
		}
		// lineEnding is read before its lift, when it still equals position, so prevPos stays on
		// the unraised path.
		prevPos = (lineEnding != null) ? lineEnding.transform.position : position;
		if (lineEnding != null) {
            lineEnding.transform.position += segmentPlaceDelta;
		}
	}
	
	public override void initFirstSegment(Vector3 start, Vector3 end) {
		base.initFirstSegment(start,end);
		
		GameObject pathSegment = (GameObject)Object.Instantiate(lineSpritePrefab);
		pathSegment.transform.parent = transform;
		pathSegment.transform.position = end;
		applyRotationForElement(pathSegment, start,end);
		prevCreatedSegmentPosition = pathSegment.transform.position;
		
		if (lineEndingPrefab != null) {
			lineEnding = (GameObject)Object.Instantiate(lineEndingPrefab);
			lineEnding.transform.parent = transform;
            lineEnding.transform.position = end;
			applyRotationForElement(lineEnding, start, end);
        }
		
		prevPos = end;
		// Seeds the tangent pair with start and end, so the first added point is oriented relative
		// to the first segment.
		nextTangentVectorCalculation = prevPos;
		prevTangentVectorCalculation = start;
		
		pathSegment.transform.position += segmentPlaceDelta;
		if (lineEnding != null) {
            lineEnding.transform.position += segmentPlaceDelta;
		}
	}
	
	public override void fillWithPoints(List<Vector3> points, float scale) {
		base.fillWithPoints(points,scale);
		
		lengthFromPreviousSegment = 0.0f;
		
		// vertices must not be empty. Starting prevPos at the first vertex makes its distance step
		// zero.
		prevPos = vertices[0];
		for (int t = 0; t < vertices.Count; t++) {
			Vector3 pos = vertices[t];
			
			lengthFromPreviousSegment += Vector3.Distance(pos,prevPos);
			
			if (Vector3.Distance(pos,nextTangentVectorCalculation) > tangentCalculationQuantum) {
				prevTangentVectorCalculation = nextTangentVectorCalculation;
				nextTangentVectorCalculation = pos;
			}

			// Only the marker's rotation follows the vertices here; its position is left
			// unchanged.
			if (lineEnding != null) {
				applyRotationForElement(lineEnding,prevTangentVectorCalculation,nextTangentVectorCalculation);
			}
			
			if (lengthFromPreviousSegment >= spriteDeltaDistance) {
				GameObject pathSegment = (GameObject)Object.Instantiate(lineSpritePrefab);
				pathSegment.transform.parent = transform;
				
				Vector3 toPrev = prevPos - prevCreatedSegmentPosition;
				Vector3 currentPos = pos - prevCreatedSegmentPosition;
				currentPos = 0.5f * (currentPos + toPrev);
				Vector3 newSegmentPos = prevCreatedSegmentPosition + currentPos.normalized * spriteDeltaDistance;
				pathSegment.transform.position = newSegmentPos;
				
				applyRotationForElement(pathSegment,prevTangentVectorCalculation,nextTangentVectorCalculation);
				
				lengthFromPreviousSegment -= spriteDeltaDistance;
				prevCreatedSegmentPosition = pathSegment.transform.position;
				pathSegment.transform.position += segmentPlaceDelta;
			}
			prevPos = vertices[t];
		}
	}
	
	protected void applyRotationForElement(GameObject lineElement,Vector3 prev, Vector3 current) {
		// The element's forward axis points from prev toward current.
		Vector3 forward = current - prev;
		Quaternion targetRotation = Quaternion.LookRotation(forward);
		lineElement.transform.rotation = targetRotation;
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
