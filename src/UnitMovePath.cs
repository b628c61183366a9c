/*
 * Stores a unit's path as vertices and moves a position along it at a given speed, removing drawn
 * trace markers once they are passed. initFirstSegment, addPathPosition, fillWithPoints and
 * extendPath build vertices. startMoveOnPath must run afterwards to compute cumulative distances
 * before getNextPositionOnPath is called. Subclasses fill tracesToRemove in path order, and each
 * entry's segment index and fraction let the mover drop those behind it, then call
 * updatePathTraces.
 */
using UnityEngine;
using System.Collections.Generic;
public class UnitMovePath : MonoBehaviour
{
    protected List<Vector3> vertices;
    protected float currentDoneDistance;
    /// <summary>
    /// A point on the segment from vertex beginIndex to endIndex, at fraction factor (0 at the
    /// start, 1 at the end).
    /// </summary>
    protected class FilteredPosition
    {
        public Vector3 position;
        public int beginIndex;
        public int endIndex;

        public float factor;

        public FilteredPosition(Vector3 v, int sind, int endind, float fact)
        {
            position = v;
            beginIndex = sind;
            endIndex = endind;
            factor = fact;

        }
    }
    protected class TraceToRemove
    {
        /// <summary>
        /// in case line renderer
        /// traceObject == null
        /// </summary>
        public GameObject traceObject;
        public FilteredPosition positionData;

        public TraceToRemove(GameObject gobj, FilteredPosition positionD)
        {
            traceObject = gobj;
            positionData = positionD;
        }
    }
    protected List<TraceToRemove> tracesToRemove;
    /// <summary>
    /// Path length from vertex 0 up to each vertex: vertices (0,0,0), (3,0,0), (3,0,4) give 0, 3,
    /// 7.
    /// </summary>
    protected float[] accumulativeDistances;
    /// <summary>
    /// Only increases during a run, so each search resumes where the last one stopped.
    /// </summary>
    protected int currentPointIndex;
    protected int currentTraceIndex;
    protected PlayerColor playerColor;
    // Use this for initialization
    void Awake()
    {

        initMovePath();



    }

    public virtual void setPlayerColor(PlayerColor col)
    {
        playerColor = col;
    }

    public virtual void initMovePath()
    {
        vertices = new List<Vector3>();
        tracesToRemove = new List<TraceToRemove>();

    }

    public virtual void fillWithPoints(List<Vector3> points, float scale)
    {
        vertices.Clear();
        vertices.AddRange(points);
    }
    public virtual void initFirstSegment(Vector3 start, Vector3 end)
    {
        ended = false;
        vertices.Add(start);
        vertices.Add(end);
    }

    public virtual void addPathPosition(Vector3 position)
    {
        vertices.Add(position);
    }
    bool ended = false;
    public virtual void endPath()
    {
        ended = true;
    }

    public bool isEnded()
    {
        return ended;
    }
    public virtual void extendPath(Vector3 bottomLeft, Vector3 topRight)
    {
        // Needs more than two vertices. It prolongs the first segment backwards and the last
        // segment forwards to the rectangle spanned by bottomLeft and topRight in the xz plane,
        // adding one vertex at each end when an edge is hit.
        if (vertices.Count > 2)
        {
            Debug.Log("Extending path");
            Vector3 pos;
            bool cropResult = cropLine(vertices[0], vertices[1], bottomLeft, topRight, out pos);
            if (cropResult)
            {
                Debug.Log("Added pos");
                Debug.Log(pos);
                vertices.Insert(0, pos);
            }

            Vector3 lastVertex = vertices[vertices.Count - 1];
            Vector3 preLastVectex = vertices[vertices.Count - 2];
            // When the last two vertices coincide, the third-to-last gives the direction instead
            // of a zero-length segment.
            if (lastVertex == preLastVectex && vertices.Count > 2)
            {
                preLastVectex = vertices[vertices.Count - 3];
            }
            cropResult = cropLine(lastVertex, preLastVectex, bottomLeft, topRight, out pos);
            if (cropResult)
            {
                Debug.Log("Added pos");
                Debug.Log(pos);
                vertices.Add(pos);
            }
        }

    }
    /// <summary>
    /// Intersects the line through v1 and v2 with the lines x = bottomLeft.x, x = topRight.x, z =
    /// bottomLeft.z and z = topRight.z, keeping v1's y. It returns the nearest candidate on the
    /// side of v1 away from v2. Example: v1 (1,0,1), v2 (2,0,2) with bounds -5 to 5 have slope 1
    /// and give (-5,0,-5) twice and (5,0,5) twice; only (-5,0,-5) points away from v2, so it is
    /// chosen.
    /// </summary>
    protected bool cropLine(Vector3 v1, Vector3 v2, Vector3 bottomLeft, Vector3 topRight, out Vector3 intersection)
    {
        Debug.Log("Cropping: ");
        Debug.Log(v1);
        Debug.Log(v2);
        Vector3[] candidats = new Vector3[2];
        intersection = Vector3.zero;
        if (v1.x == v2.x)
        {
            //Ride na osi x
            candidats[0] = new Vector3(v1.x, v1.y, bottomLeft.z);
            candidats[1] = new Vector3(v1.x, v1.y, topRight.z);
        }
        else if (v1.z == v2.z)
        {
            //Ride na osi z
            candidats[0] = new Vector3(bottomLeft.x, v1.y, v1.z);
            candidats[1] = new Vector3(topRight.x, v1.y, v1.z);
        }
        else
        {
            float slop = (v2.z - v1.z) / (v2.x - v1.x);
            float newZ = slop * (bottomLeft.x - v1.x) + v1.z;
            candidats = new Vector3[4];
            candidats[0] = new Vector3(bottomLeft.x, v1.y, newZ);
            newZ = slop * (topRight.x - v1.x) + v1.z;
            candidats[1] = new Vector3(topRight.x, v1.y, newZ);

            float newX = (bottomLeft.z - v1.z) / slop + v1.x;
            candidats[2] = new Vector3(newX, v1.y, bottomLeft.z);
            newX = (topRight.z - v1.z) / slop + v1.x;
            candidats[3] = new Vector3(newX, v1.y, topRight.z);
        }
        float minDist = float.PositiveInfinity;

        Vector3 dif = v1 - v2;
        int minIndex = -1;

        for (int i = 0; i < candidats.Length; i++)
        {
            Debug.Log("Candidat: ");
            Debug.Log(candidats[i]);

            Vector3 difc = candidats[i] - v1;
            // A positive dot product keeps only candidates beyond v1, away from v2; with none, the
            // method returns false and intersection stays zero.
            if (Vector3.Dot(difc, dif) > 0)
            {
                Debug.Log("HAs proper dot product");
                float currDist = difc.magnitude;
                if (currDist < minDist)
                {
                    minIndex = i;
                    minDist = currDist;
                }
            }
        }
        if (minIndex != -1)
        {
            intersection = candidats[minIndex];
            return true;
        }

        return false;

    }
    protected Quaternion getRotationForElement(Vector3 prev,Vector3 current)
    {
        Vector3 rotVector = current - prev;
        Quaternion curRotation = Quaternion.LookRotation(rotVector);
        return curRotation;
    }

    public bool startMoveOnPath()
    {
        // An empty path cannot be followed; otherwise progress is reset and cumulative distances
        // are recomputed from the current vertices.
        if (vertices.Count == 0)
        {
            return false;
        }
        currentDoneDistance = 0;
        currentPointIndex = 0;

        accumulativeDistances = new float[vertices.Count];
        accumulativeDistances[0] = 0;
        currentTraceIndex = 0;
        for (int i = 1; i < vertices.Count; i++)
        {
            accumulativeDistances[i] = accumulativeDistances[i - 1] + Vector3.Distance(vertices[i - 1], vertices[i]);
        }
        return true;
    }

    public bool getSecondVert(out Vector3 res)
    {
        res = Vector3.zero;
        if (vertices.Count>1)
        {
            res = vertices[1];
            return true;
        }
        return false;
    }
    /// <summary>
    /// Adds speed * timeDelta to the distance travelled, finds the first vertex whose cumulative
    /// distance reaches it, and interpolates within that segment. With the distances 0, 3, 7 above
    /// and 5 travelled: i is 2, the fraction is (5 - 3) / 4 = 0.5, and newPos is (3,0,2). Returns
    /// false once the end is reached, with newPos on the last vertex.
    /// </summary>
    public bool getNextPositionOnPath(float speed, out Vector3 newPos, float timeDelta)
    {
        float deltaD = speed * timeDelta;
        currentDoneDistance += deltaD;
        newPos = vertices[0];
        // No progress yet, or startMoveOnPath not called, yields the first vertex.
        if (currentDoneDistance == 0 || accumulativeDistances == null)
        {
            return true;
        }
        if (currentDoneDistance >= accumulativeDistances[accumulativeDistances.Length - 1])
        {
            newPos = vertices[vertices.Count - 1];
            return false;
        }

        for (int i = currentPointIndex; i < vertices.Count; i++)
        {
            // Because progress is positive here and accumulativeDistances[0] is 0, the match is at
            // index 1 or later, so i - 1 is valid.
            if (accumulativeDistances[i] >= currentDoneDistance)
            {
                currentPointIndex = i;

                float wholeDistance2Big = accumulativeDistances[i] - accumulativeDistances[i - 1];

                float wholeDistance2 = currentDoneDistance - accumulativeDistances[i - 1];



                // Avoids dividing by zero on a segment between duplicate vertices.
                if (wholeDistance2Big != 0)
                {
                    float factor = wholeDistance2 / wholeDistance2Big;

                    newPos = vertices[i - 1] + (vertices[i] - vertices[i - 1]) * factor;


                    bool cont = true;
                    bool doUpdate = false;
                    while (cont && tracesToRemove.Count > 0)
                    {
                        TraceToRemove trace = tracesToRemove[0];
                        // Traces lie in path order, so removal stops at the first one still ahead:
                        // one on a later segment, or on the same segment past the current
                        // fraction.
                        if ((trace.positionData.endIndex < i) ||
                            (trace.positionData.endIndex == i && trace.positionData.factor <= factor))
                        {
                            doUpdate = true;
                            tracesToRemove.Remove(trace);
                            if (trace.traceObject != null)
                            {
                                Destroy(trace.traceObject);
                            }
                        }
                        else
                        {
                            cont = false;
                            break;
                        }
                    }
                    if (doUpdate)
                    {
                        updatePathTraces();
                    }
                }
                return true;
            }
        }
        return false;
    }

    protected virtual void updatePathTraces()
    { }


}
