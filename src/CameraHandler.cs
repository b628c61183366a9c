/*
 * Shakes the camera. playShock picks shockPoints random points on a sphere of radius shockDistance
 * around initPosition. Update then eases the camera to each point in turn, returns it to
 * initPosition, and switches back to FIXED. initPosition is captured in Start and serves both as
 * the shake centre and as the return point, so updateInitPosition must be called after the camera
 * is moved on purpose.
 */
using UnityEngine;
public class CameraHandler : MonoBehaviour
{
    public enum CameraState { FIXED, PLAYING_SHOCK }

    public float shockSpeed = 8;
    public float shockDistance = 1;
    public int shockPoints = 4;
    /// <summary>
    /// The distance within which a shake point counts as reached; the final return uses a much
    /// tighter 0.0001.
    /// </summary>
    protected float shockError = 0.4f;
    protected int currentShockPointIndex;
    
    protected float currShockError;
    protected Vector3 initPosition;
    protected Vector3[] destShockPositions;
    protected Vector3 currentShockDest;
    protected CameraState currentState;
    // Use this for initialization
    void Start()
    {
        initPosition = transform.position;
    }

    public void playShock()
    {
        destShockPositions = new Vector3[shockPoints];
        for (int i = 0; i < destShockPositions.Length; i++)
        {
            destShockPositions[i] = Random.onUnitSphere * shockDistance + initPosition;
        }
        currentState = CameraState.PLAYING_SHOCK;
        currentShockPointIndex = 0;
        setNewDestination();
        currShockError = shockError;
    }
    // Update is called once per frame
    void Update()
    {

        if (currentState == CameraState.PLAYING_SHOCK)
        {
            // Lerp by deltaTime * shockSpeed covers a fraction of the remaining gap each frame
            // (about 13% at speed 8 and 60 fps), so the camera never lands exactly and the
            // distance threshold is needed.
            transform.position = Vector3.Lerp(transform.position, currentShockDest, Time.deltaTime * shockSpeed);
            if (Vector3.Distance(transform.position, currentShockDest) < currShockError)
            {

                if (currentShockPointIndex < destShockPositions.Length - 1)
                {
                    currentShockPointIndex++;
                    setNewDestination();


                }
                else
                {
                    // After the last shake point, the target switches once to initPosition with a
                    // tight threshold; reaching it ends the shake.
                    if (currentShockDest != initPosition)
                    {
                        currentShockDest = initPosition;
                        currShockError = 0.0001f;

                    }
                    else
                    {
                        currentState = CameraState.FIXED;

                    }

                }

            }
        }
    }

    public void stopShock()
    {
        // Snaps straight back rather than easing, and is a no-op when no shake is running.
        if (currentState != CameraState.FIXED)
        {
            transform.position = initPosition;
            currentState = CameraState.FIXED;
        }
    }
    public void updateInitPosition()
    {
        initPosition = transform.position;
    }
    protected void setNewDestination()
    {
        currentShockDest = destShockPositions[currentShockPointIndex];
    }
}
