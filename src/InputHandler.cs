/*
 * Turns mouse, touch and arrow-key input into unit path orders and camera pitch changes. A press
 * on a unit's selection collider arms path drawing, a drag across the ground starts and then
 * extends that unit's path through GameEngine, and the release ends it. Input that draws no path
 * tilts the camera container instead. Two-finger vertical drags and held Up/Down keys both go
 * through applyCameraRotation. That method measures each gesture from currentRotation, which is
 * re-read from the transform only when the gesture ends. Any press over the GUI layer is ignored
 * for path drawing, so GUI buttons keep priority.
 */
using UnityEngine;

public class InputHandler : MonoBehaviour {
    /// <summary>
    /// Path-drawing states. FREE means no gesture is active. EXPECTED_TO_DRAW_PATH follows a press
    /// on a unit that accepts a path. TEMP_PATH_BEGIN means the drag is still over a unit's
    /// selection collider. PATH_DRAWING means ground points are being added to the path.
    /// </summary>
    protected enum InputHandlerState  {

        FREE ,
        EXPECTED_TO_DRAW_PATH,
        TEMP_PATH_BEGIN,
        PATH_DRAWING
    }

    protected GameEngine gameEngine;
    protected Vector2 pressStart;

    /// <summary>
    /// One-bit layer masks for Physics.Raycast; for example, a layer index of 8 gives the mask 256.
    /// </summary>
    public static int  unitSelectionColliderMask;
    public static int groundColliderMask;
    public static int obstacleColliderMask;
    public static int guiColliderMask;

    public Camera sceneCamera;
    protected bool inputBlocked = false;
    protected InputHandlerState currentState = InputHandlerState.FREE;
    /// <summary>
    /// The group picked by the last accepted press; later moves and the release act on it.
    /// </summary>
    protected MapUnitGroup unitToHandle = null;

    protected float raycastDistance = 100;
    protected Vector2 rotateScreenStartPoint;
    /// <summary>
    /// Pitch limits in degrees as read from eulerAngles.x; Start turns them into a 39-degree span
    /// that scales every rotation input.
    /// </summary>
    protected float maxXDeltaInRotate = 1;

    private float minRotation = 320;
    private float maxRotation = 359;
    private float maxRotationDelta;
    /// <summary>
    /// Pitch at the start of the current gesture; applyCameraRotation adds offsets to this base,
    /// not to the live rotation.
    /// </summary>
    private float currentRotation;
    protected Transform cameraContainer;

    protected Quaternion initialRot;

    public static void ensureMasksCalculated() {
        unitSelectionColliderMask =  1 << GameEngine.UNIT_SELECTION_LAYER;
        groundColliderMask = 1 << GameEngine.GROUND_LAYER;
        obstacleColliderMask = 1 << GameEngine.OBSTACLE_LAYER;
        guiColliderMask = 1 << GameEngine.GUI_LAYER;
    }

    /// <summary>
    /// Start must run before any rotation input, because it caches the camera's parent transform,
    /// reads its starting pitch and stores the rotation that setInitialSettings restores.
    /// </summary>
    void Start() {
        gameEngine = GetComponent<GameEngine>();
        ensureMasksCalculated();
        cameraContainer = sceneCamera.transform.parent;
        currentRotation = cameraContainer.rotation.eulerAngles.x;
        maxRotationDelta = maxRotation - minRotation;
        initialRot = cameraContainer.rotation;
    }

     /// <summary>
     /// Puts the camera container back to its starting rotation and re-reads the base pitch, so the
     /// next gesture starts from there.
     /// </summary>
     public  void setInitialSettings() {
        cameraContainer.rotation = initialRot;
        currentRotation = cameraContainer.rotation.eulerAngles.x;
    }

    protected float timePress;
    void Update () {
        handleTouchInput();
	}

    /// <summary>
    /// Path handling comes first; when it consumes nothing, multitouch devices check for a
    /// two-finger rotation and other devices check the arrow keys.
    /// </summary>
    private void handleTouchInput() {
       if(!handleSingleTouch())
         if (Input.multiTouchEnabled)
        handleMultiTouch();
         else
       handleKeyboard();
    }

    /// <summary>
    /// Each touch goes through the same start/move/end checks as the mouse, and the loop stops at
    /// the first touch that one of them consumes.
    /// </summary>
    private bool handleMultitouchForMove() {
        for (int i = 0; i < Input.touches.Length; i++) {
            TouchPhase tPh = Input.touches[i].phase;
            if (tPh == TouchPhase.Began) {
                if (checkActionStart(Input.touches[i].position))
                    return true;

            }
            else if (tPh == TouchPhase.Moved) {
                if (checkActionProcceed(Input.touches[i].position))
                    return true;
            }
            else if (tPh == TouchPhase.Ended) {
                if (checkActionFinished(Input.touches[i].position))
                    return true;
            }
        }

        return false;
    }
	/// <summary>
	/// Uses the touch loop when multitouch is on; otherwise it maps the left mouse button's down,
	/// held and up frames to the three action checks.
	/// </summary>
	private bool handleSingleTouch () {
       
        if (Input.multiTouchEnabled)
            return handleMultitouchForMove();

        if (Input.GetMouseButtonDown(0)) {
         
           
            pressStart = Input.mousePosition;

            if(checkActionStart(Input.mousePosition))
                return true;
      
        }
        else if(Input.GetMouseButton(0)){
           

            if (checkActionProcceed(Input.mousePosition))
                return true;
          
        }
        else if (Input.GetMouseButtonUp(0)) {
         
            if (checkActionFinished(Input.mousePosition))
                return true;

        }


        return false;
	}

    /// <summary>
    /// Runs only while no path is being drawn. When either of the first two touches begins while
    /// the other is still down, their midpoint becomes the anchor. While both move, the anchor's
    /// vertical shift as a fraction of screen height sets the rotation: for example, 540 px on a
    /// 1080 px screen gives 0.5, which is 0.5 × 2 × 39 = 39 degrees from the base. When either
    /// touch ends, the base pitch is updated from the new rotation.
    /// </summary>
    void handleMultiTouch() {
       if(currentState == InputHandlerState.FREE)
       if (Input.touches.Length >= 2) {
           if ((Input.touches[0].phase == TouchPhase.Began && Input.touches[1].phase != TouchPhase.Ended && Input.touches[1].phase != TouchPhase.Canceled)||
               (Input.touches[1].phase == TouchPhase.Began && Input.touches[0].phase != TouchPhase.Ended && Input.touches[0].phase != TouchPhase.Canceled)) {
               rotateScreenStartPoint = (Input.touches[0].position + Input.touches[1].position) * 0.5f;
           }
           else
               if ((Input.touches[0].phase == TouchPhase.Moved && Input.touches[1].phase == TouchPhase.Moved)) {
                   Vector2 delt = (Input.touches[0].position + Input.touches[1].position) * 0.5f - rotateScreenStartPoint;
                   applyCameraRotation(delt.y / Screen.height);
               }

           if (Input.touches[0].phase == TouchPhase.Ended || Input.touches[1].phase == TouchPhase.Ended) {
               currentRotation = cameraContainer.rotation.eulerAngles.x;
           }
       }

     
    }

    void handleKeyboard() {
        // timePress restarts at each new key press and grows by frame time up to 1. Holding Up for
        // half a second gives 0.5 × 78 = 39 degrees above the base, which is then clamped.
        // Releasing the key stores the reached pitch as the next base.
        if (Input.GetKeyDown(KeyCode.UpArrow) ||
           Input.GetKeyDown(KeyCode.DownArrow)) {
            timePress = 0;
        }

        if (Input.GetKey(KeyCode.UpArrow)) {
            timePress += Time.deltaTime;
            timePress = Mathf.Clamp01(timePress);
            applyCameraRotation(timePress);
        }
        else if (Input.GetKey(KeyCode.DownArrow)) {
            timePress += Time.deltaTime;
            timePress = Mathf.Clamp01(timePress);
            applyCameraRotation(-timePress);
        }
        else if (Input.GetKeyUp(KeyCode.UpArrow) || Input.GetKeyUp(KeyCode.DownArrow)) {
            timePress = 0;
            currentRotation = cameraContainer.rotation.eulerAngles.x;
        }

    }

    /// <summary>
    /// val is an offset from the gesture's base, where 1.0 means twice the allowed span. The result
    /// is clamped to 320–359 degrees, for example 330 + 0.25 × 78 = 349.5. Rotation, icon refresh
    /// and camera-position update happen only when the clamped pitch differs from the current one.
    /// </summary>
    protected void applyCameraRotation(float val) {
        gameEngine.stopCameraShock();
        float cameraRot = currentRotation + val * 2 * maxRotationDelta;
        cameraRot = Mathf.Clamp(cameraRot, minRotation, maxRotation);
        if (cameraContainer.rotation.eulerAngles.x != cameraRot) {
            cameraContainer.rotation = Quaternion.Euler(cameraRot, cameraContainer.rotation.eulerAngles.y, cameraContainer.rotation.eulerAngles.z );
            onCameraRotationChanged();
        }
    }

    /// <summary>
    /// In FREE state a release over the GUI leaves everything as it is. A release in PATH_DRAWING
    /// closes the group's path and starts its move only when the battle is already running. It then
    /// resets to FREE and reports the release as consumed.
    /// </summary>
    private bool checkActionFinished(Vector2 mousePos) {
        if (currentState == InputHandlerState.FREE) {
            if (guiHit(mousePos))
                return false;
        }

        Debug.Log("Check Ending");

        if (currentState == InputHandlerState.PATH_DRAWING) {
            Debug.Log("Ending path!");
            unitToHandle.endPath();
            if (gameEngine.isBattleStarted()) {
                Debug.Log(" battle started starting move ");
                unitToHandle.startMove();

            }
            setCurrentState(InputHandlerState.FREE);
            return true;
        }
        // A tap on a group that never left its selection collider ends without a path.
        setCurrentState(InputHandlerState.FREE);
        return false;
    }

   /// <summary>
   /// Casts from the GUI camera against GUI-layer colliders only, up to raycastDistance.
   /// </summary>
   protected bool guiHit(Vector2 mousePos) {
      Ray ray = gameEngine.guiController.guiCamera.ScreenPointToRay(mousePos);
      RaycastHit hit;
      bool  hitFound = Physics.Raycast(ray, out hit, raycastDistance, guiColliderMask);
      return hitFound;
    }

   protected void onCameraRotationChanged() {
       gameEngine.updateIcons();
       gameEngine.updateCameraInitPosition();
   }


    /// <summary>
    /// The selection collider's parent must carry the MapUnitGroup. The engine is told about the
    /// selection even when the group cannot take a new path. Only a group that can take a path has
    /// its old path cleared, is set to await orders and arms path drawing, which makes the press
    /// count as consumed.
    /// </summary>
    private bool checkActionStart(Vector2 mousePos) {
        if (guiHit(mousePos))
            return false;
        Ray ray = sceneCamera.ScreenPointToRay(mousePos);
       
        bool hitFound = false;
        RaycastHit hit;

        hitFound = Physics.Raycast(ray, out hit, raycastDistance, unitSelectionColliderMask);
        if (hitFound) {
            Debug.Log("Found hit for unit selection / path drawing!");
            unitToHandle = hit.collider.transform.parent.GetComponent<MapUnitGroup>();
            gameEngine.handleUnitSelected(unitToHandle);

            if (unitToHandle.canTakeANewPath()) {
                unitToHandle.setCurrentState(MapUnitState.AWAITING_ORDER);
                unitToHandle.removePath();
                setCurrentState(InputHandlerState.EXPECTED_TO_DRAW_PATH);
               
                return true;
            }

        }
        return false;
    }


    /// <summary>
    /// Needs a ground hit under the pointer, and does nothing in FREE state. While the pointer is
    /// still over any unit selection collider, the state stays TEMP_PATH_BEGIN. The first ground
    /// point off those colliders starts the path and confirms it. Every later move adds its ground
    /// point to that path.
    /// </summary>
    private bool checkActionProcceed(Vector2 mousePos) {
        if (currentState == InputHandlerState.FREE) {
            if (guiHit(mousePos))
                return false;
        }

        Ray ray = sceneCamera.ScreenPointToRay(mousePos);

        if (currentState == InputHandlerState.EXPECTED_TO_DRAW_PATH ||
          currentState == InputHandlerState.TEMP_PATH_BEGIN ||
          currentState == InputHandlerState.PATH_DRAWING) {
            RaycastHit hit;
            bool hitFound = Physics.Raycast(ray, out hit, raycastDistance, groundColliderMask);

            if (hitFound) {
                if (currentState == InputHandlerState.EXPECTED_TO_DRAW_PATH ||
                 currentState == InputHandlerState.TEMP_PATH_BEGIN) {


                    RaycastHit ghit;
                    hitFound = Physics.Raycast(ray, out ghit, raycastDistance, unitSelectionColliderMask);
                    if (!hitFound) {
                        gameEngine.startDrawingPath(unitToHandle, hit.point);
                        setCurrentState(InputHandlerState.PATH_DRAWING);
                        unitToHandle.confirmPath();
                    }
                    else {
                        setCurrentState(InputHandlerState.TEMP_PATH_BEGIN);
                    }
                   
                    return true;
                }

                gameEngine.continueCurrentPath(unitToHandle, hit.point);
                return true;

            }
        }

        return false;
    }

    protected void setCurrentState(InputHandlerState st) {
        currentState = st;
    }


}
