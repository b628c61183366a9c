/*
 * Smooths a unit's path into a Bezier curve and draws it either as a LineRenderer or as a row of
 * sprite objects spaced lineSpriteStripeDistance apart, with an optional end marker. Points come
 * all at once through fillWithPoints, or incrementally: initFirstSegment seeds the curve, then
 * addPathPosition samples each new position and re-interpolates at most every updateTimeout
 * seconds. After each change, vertices is replaced by the curve's drawing points and
 * applySpritesToPoints rebuilds tracesToRemove. The base class consumes those entries as the unit
 * moves, and updatePathTraces redraws what is left.
 */
using UnityEngine;
using System.Collections.Generic;
public class UnitBezierPath : UnitMovePath
{
    protected BezierPath bezierPath;
    public GameObject[] lineSpritePrefabs;
    public GameObject[] lineEndingPrefabs;
    protected GameObject currentLineSpritePrefab;
    protected GameObject lineEnding;

    public float lineSpriteStripeDistance = 0.3f;
    public LineRenderer lineRenderer;
    public float minDistFromEnd = 0.2f;

    private Quaternion destLineEndingRotation;

    /// <summary>
    /// Lifts every drawn element slightly above the path points so it renders over the ground.
    /// </summary>
    protected Vector3 segmentPlaceDelta = new Vector3(0, 0.02f, 0);


    public bool useLineRenderer = true;
    public bool drawingEnding = true;
    public bool visible = true;
    /// <summary>
    /// Sampling happens on every addPathPosition call, but the costlier interpolation runs only
    /// when this many seconds have passed.
    /// </summary>
    protected float updateTimeout = 0.05f;
    protected float lastUpdateTime;
    protected float minDistance = 0.2f;
    protected float minSqrDistance = 0.01f;
    protected float maxSqrDistance = 2f;

    protected float scale = 0.35f;
    public override void initMovePath()
    {
        base.initMovePath();
        bezierPath = new BezierPath();
        lastUpdateTime = 0;
    }

    public override void fillWithPoints(List<Vector3> points, float newSc)
    {
        bezierPath = new BezierPath();
        base.fillWithPoints(points, newSc);
        // The base call copies the raw points into vertices, the curve is fitted to them, and
        // vertices is then replaced by curve points, so later movement follows the smoothed curve.
        bezierPath.Interpolate(vertices, newSc);
        List<Vector3> verts = bezierPath.GetDrawingPoints2();
        vertices = verts;
        if (visible)
        {
            applySpritesToPoints(verts, lineSpriteStripeDistance);
        }
    }
    public override void initFirstSegment(Vector3 start, Vector3 end)
    {
        bezierPath = new BezierPath();


        bezierPath.SamplePointsOnline(start, minDistance);
        bezierPath.SamplePointsOnline(end, minDistance);
        bezierPath.InterpolateOnline(end, scale);


        List<Vector3> verts = bezierPath.GetDrawingPoints2();

        // Guarantees at least two points, because the end marker's direction is taken from the
        // last two.
        if (verts.Count < 2)
        {
            verts.Add(start);
            verts.Add(end);
        }
        vertices = verts;


        // The marker sits on the last point and faces along the final segment, from the
        // second-to-last point to the last.
        initLineEnding(verts[verts.Count - 1], verts[verts.Count - 2], verts[verts.Count - 1]);

        if (visible)
        {
            applySpritesToPoints(verts, lineSpriteStripeDistance);

        }
    }
    private void initLineEnding(Vector3 end, Vector3 prev, Vector3 next)
    {
        if (!drawingEnding)
        {
            return;
        }
        if (lineEnding != null)
        {
            // Only one end marker exists at a time; the old one is destroyed before a new one is
            // made.
            Destroy(lineEnding);
        }
        lineEnding = (GameObject)Instantiate(lineEndingPrefabs[0]);
        lineEnding.transform.parent = this.transform;
        lineEnding.transform.position = end + segmentPlaceDelta;
        Quaternion qrot = getRotationForElement(prev, next);
        lineEnding.transform.rotation = qrot;
    }
    private void updateLineEnding(Vector3 pos, Vector3 prev, Vector3 next)
    {
        if (!drawingEnding)
        {
            return;
        }

        // Assumes initLineEnding already created lineEnding.
        lineEnding.transform.position = pos + segmentPlaceDelta;
        Quaternion qrot = getRotationForElement(prev, next);
        lineEnding.transform.rotation = qrot;
    }
    public override void addPathPosition(Vector3 position)
    {
        bezierPath.SamplePointsOnline(position, minDistance);

        if (Time.time - lastUpdateTime > updateTimeout)
        {
            bezierPath.InterpolateOnline(position, scale);
            lastUpdateTime = Time.time;

        }

        List<Vector3> verts = bezierPath.GetDrawingPoints2();
        vertices = verts;
        if (visible)
        {
            applySpritesToPoints(verts, lineSpriteStripeDistance);
            // Reads verts[Count - 2], so at least two drawing points must exist. The marker
            // follows the raw input position, not the curve's last point.
            updateLineEnding(position, verts[verts.Count - 2], verts[verts.Count - 1]);
        }
    }
    public override void extendPath(Vector3 bottomLeft, Vector3 topRight)
    {
        base.extendPath(bottomLeft, topRight);
        if (visible)
        {
            applySpritesToPoints(vertices, lineSpriteStripeDistance);
        }
    }
    /// <summary>
    /// Converts points into FilteredPosition records, each a segment (i-1 to i) and a fraction
    /// along it. The first point is always kept with fraction 0. In LineRenderer mode every later
    /// point is kept with fraction 1. In sprite mode a record is placed every spriteDelta of path
    /// length. dSum is the distance walked since the last record, and passSum is that value at the
    /// previous point.
    /// </summary>
    protected void applySpritesToPoints(List<Vector3> points, float spriteDelta)
    {
        float dSum = 0;
        List<FilteredPosition> filteredTraces = new List<FilteredPosition>();
        float passSum = 0;
        float passDelta = 0;
        for (int i = 0; i < points.Count; i++)
        {
            passDelta = 0;
            if (i > 0)
            {
                passDelta = Vector3.Distance(points[i], points[i - 1]);
            }
            dSum += passDelta;
            if (i == 0)
            {
                FilteredPosition fpos = new FilteredPosition(points[i], i, i + 1, 0);
                filteredTraces.Add(fpos);
            }
            else if (useLineRenderer)
            {
                FilteredPosition fpos = new FilteredPosition(points[i], i - 1, i, 1.0f);
                filteredTraces.Add(fpos);
            }
            else if (dSum >= spriteDelta)
            {
                // Worked example with spriteDelta 0.3: passSum 0.2 and a segment of 0.5 give dSum
                // 0.7. Then mDist is 0.5, the first fraction is (0.3 - 0.2) / 0.5 = 0.2, and dSum
                // resets to the remaining 0.4. The loop adds fraction 0.2 + 0.6 = 0.8 and stops
                // with 0.1 left to carry forward.
                float mDist = dSum - passSum;

                if (mDist != 0)
                {
                    float minDistFactor = (spriteDelta - passSum) / mDist;

                    Vector3 minDistPos = (points[i] - points[i - 1]) * minDistFactor + points[i - 1];
                    FilteredPosition fpos = new FilteredPosition(minDistPos, i - 1, i, minDistFactor);
                    filteredTraces.Add(fpos);

                    dSum = Vector3.Distance(points[i], minDistPos);

                    float localSum = dSum;
                    Vector3 posToFilter = (points[i] - points[i - 1]);
                    float mDistFilter = posToFilter.magnitude;
                    posToFilter.Normalize();
                    while (localSum > spriteDelta)
                    {
                        minDistPos = minDistPos + posToFilter * spriteDelta;
                        minDistFactor = minDistFactor + (spriteDelta / mDistFilter);
                        fpos = new FilteredPosition(minDistPos, i - 1, i, minDistFactor);
                        filteredTraces.Add(fpos);

                        localSum -= spriteDelta;
                        dSum = Vector3.Distance(points[i], minDistPos);
                    }
                }


            }
            passSum = dSum;

        }



        // Sprite mode reuses existing trace objects by moving them to the new positions, and only
        // instantiates sprites for positions beyond the current count.
        if (!useLineRenderer)
        {
            Quaternion lastRot = Quaternion.identity;
            for (int i = 0; i < tracesToRemove.Count && i < filteredTraces.Count; i++)
            {
                tracesToRemove[i].traceObject.transform.position = filteredTraces[i].position + segmentPlaceDelta;
                if (i < filteredTraces.Count - 1)
                {
                    // LookAt followed by keeping only the yaw leaves each sprite flat and facing
                    // the next one; the last sprite copies the previous rotation.
                    tracesToRemove[i].traceObject.transform.LookAt(filteredTraces[i + 1].position);
                    tracesToRemove[i].traceObject.transform.rotation
                        = Quaternion.Euler(0, tracesToRemove[i].traceObject.transform.rotation.eulerAngles.y, 0);
                    lastRot = tracesToRemove[i].traceObject.transform.rotation;
                }
                else
                {
                    tracesToRemove[i].traceObject.transform.rotation = lastRot;
                }
                tracesToRemove[i].positionData = filteredTraces[i];
            }
            for (int i = tracesToRemove.Count; i < filteredTraces.Count; i++)
            {
                if (i == filteredTraces.Count - 1 && drawingEnding)
                {
                    // Skips the final sprite when it would lie within minDistFromEnd of the end
                    // marker.
                    if (Vector3.Distance(lineEnding.transform.position, filteredTraces[i].position) < minDistFromEnd)
                    {
                        break;
                    }
                }
                GameObject traceObject = (GameObject)Instantiate(currentLineSpritePrefab);
                traceObject.transform.localScale = currentLineSpritePrefab.transform.localScale;
                traceObject.transform.parent = this.transform;
                traceObject.transform.position = filteredTraces[i].position + segmentPlaceDelta;

                if (i < filteredTraces.Count - 1)
                {
                    traceObject.transform.LookAt(filteredTraces[i + 1].position);
                    traceObject.transform.rotation =
                        Quaternion.Euler(0, traceObject.transform.rotation.eulerAngles.y, 0);
                    lastRot = traceObject.transform.rotation;
                }
                else
                {
                    traceObject.transform.rotation = lastRot;
                }
                TraceToRemove traceToRemove = new TraceToRemove(traceObject, filteredTraces[i]);
                tracesToRemove.Add(traceToRemove);
            }

        }
        else
        {
            Debug.Log("Setting vertices: " + filteredTraces.Count);
            lineRenderer.SetVertexCount(filteredTraces.Count);
            // LineRenderer mode rebuilds the trace list with null objects, so entries only carry
            // positions that the base class uses to trim the line.
            tracesToRemove.Clear();
            for (int i = 0; i < filteredTraces.Count; i++)
            {
                tracesToRemove.Add(new TraceToRemove(null, filteredTraces[i]));
                lineRenderer.SetPosition(i, filteredTraces[i].position + segmentPlaceDelta);
            }

        }


    }

    public override void setPlayerColor(PlayerColor col)
    {
        base.setPlayerColor(col);
        // Sprite prefabs are indexed by the PlayerColor enum value, so the array order must match
        // the enum.
        currentLineSpritePrefab = lineSpritePrefabs[(int)col];
    }
    protected override void updatePathTraces()
    {

        // After the base class drops passed traces, the line is rebuilt from the remaining ones,
        // so the part already travelled disappears. Sprite mode needs nothing here, because passed
        // sprites are destroyed.
        if (useLineRenderer)
        {
            lineRenderer.SetVertexCount(tracesToRemove.Count);
            for (int i = 0; i < tracesToRemove.Count; i++)
            {
                lineRenderer.SetPosition(i, tracesToRemove[i].positionData.position + segmentPlaceDelta);
            }
        }
    }
    public override void endPath()
    {
        base.endPath();
    }
}
