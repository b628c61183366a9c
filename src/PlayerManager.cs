/*
 * Manages one player's side: the MapUnitGroup children it collects, that side's persisted
 * PlayerManagerData, and the win check. Awake gathers the units and builds cumulative destination
 * weights. Start finds the GameEngine two levels up, loads data through GameManager and sums the
 * starting energy. The same manager also picks random opponent units and weighted destinations,
 * spawns units into its spawn area and passes money and upgrade spending on to the data object,
 * which saves it.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerManager : MonoBehaviour {

    protected List<MapUnitGroup> units;
    public PlayerColor fraction;

    protected GameEngine gameEnginge;

    public BetweenPointCube spawnArea;
    protected float spawnHeight = 0.5f;
    public enum WonCondition { NUMBER_ENEMIES_KILLED , OBJECTS_DESTROYED}
  
    public int enemiesToKillNumber = 4;

    public MapUnitGroup[] targetToDestroy;
    /// <summary>
    /// Weights that pair with targetToDestroy by index; initOnAwake turns them into running sums.
    /// </summary>
    public float[] destinationProbabilities;
    protected float[] accumulativeProbs;


    protected PlayerManagerData playerManagerData;
    public WonCondition currentWonCondition;

    protected float initialUnitsEnergy;
    void Awake () {
        initOnAwake();
	}

    public  int getAliveUnitsNumber() {
        int count = 0;
        foreach (MapUnitGroup un in units) {
            if (un.isAlive())
                count++;
        }

        return count;
    }

    public float getInitialUnitsEnergy() {
        return initialUnitsEnergy;
    }

    /// <summary>
    /// Runs in Start, after Awake has filled units, so the sum covers the units present before any
    /// spawning.
    /// </summary>
    protected void calculateInitialEnergy() {
        float f = 0;
        foreach (MapUnitGroup tt in units) {
            f += tt.getCurrentEnergy();
        }

        initialUnitsEnergy = f;
    }

    /// <summary>
    /// Sums the units still in the list; groups removed through removeUnit no longer count.
    /// </summary>
    public float getFinalUnitsEnergySum() {
        float f = 0;
        foreach (MapUnitGroup tt in units) {
            f += tt.getCurrentEnergy();
        }
        return f;
    }

    /// <summary>
    /// Clears every slot in targetToDestroy that holds the given group, then evaluates the win
    /// condition with that slot now empty.
    /// </summary>
    public bool checkShouldDestroy(MapUnitGroup un) {
        for (int i = 0; targetToDestroy != null && i < targetToDestroy.Length; i++) {
            if (targetToDestroy[i] == un)
                targetToDestroy[i] = null;
        }
        return checkPlayerWon();
    }



    /// <summary>
    /// Draws up to desiredNumberTries alive opponent units of the allowed types and drops repeats,
    /// then appends one weighted destination. The destination is appended even when it is null,
    /// except when it equals the last entry already in the list.
    /// </summary>
    public List<Transform> getRandomUnitsAndDestination(List<UnitType> canAttackTypes, int desiredNumberTries) {
        List < Transform >  movingTransforms = new List<Transform>();
        PlayerManager enemyManager = getGameEngine().getOpponentPlayerManager(this);
        for (int i = 0; i < desiredNumberTries; i++) {
           
            MapUnitGroup randomEnemy = enemyManager.getRandomAliveUnit(canAttackTypes, true);
            if(randomEnemy != null)
            if (!movingTransforms.Contains(randomEnemy.transform)) {
                movingTransforms.Add(randomEnemy.transform);
            }
        }

        Transform dest = getRandomDestination();
        if (movingTransforms.Count == 0 || movingTransforms[movingTransforms.Count-1] != dest) {
            movingTransforms.Add(dest);
        }

        return movingTransforms;
    }

    /// <summary>
    /// With running sums [0.5, 0.8, 1.0] and rand 0.65, idx stops at 1. The loop never moves past
    /// the last index, so a rand above the final sum picks the last target. A target slot that has
    /// been cleared yields null.
    /// </summary>
    protected Transform getRandomDestination() {
        if (targetToDestroy == null || targetToDestroy.Length == 0)
            return null;
        float  rand = Random.value;
        int idx = 0;
        while (rand > accumulativeProbs[idx] && idx < targetToDestroy.Length-1) idx ++;
        if (idx < targetToDestroy.Length) {
            if (targetToDestroy[idx] != null)
                return targetToDestroy[idx].transform;
            else
                return null;
        }
        return null;
    }

    /// <summary>
    /// When handleKilled is false the group only leaves the list and the engine is not notified.
    /// </summary>
    public virtual void removeUnit(MapUnitGroup unit, bool handleKilled) {
        units.Remove(unit);
        if (handleKilled)
            gameEnginge.handleGameObjectKilled(this, unit);
    }

    public virtual void increaseMoney(int val) {
        playerManagerData.increaseMoney(val);
        gameEnginge.updatePlayerMoney(getMoney());
    }

    public int getMoney() {
        return playerManagerData.money;
        
    }

    public void increaseExperience(int v) {
        playerManagerData.increaseExperience(v);
    }

    /// <summary>
    /// Looks for GameEngine on the grandparent first, then on the scene object named "GameEngine";
    /// the first result found is cached.
    /// </summary>
    public GameEngine getGameEngine() {
        if(gameEnginge == null  && transform.parent != null && transform.parent.parent != null)
        gameEnginge = transform.parent.parent.GetComponent<GameEngine>();
        
        if (gameEnginge == null)
            gameEnginge = GameObject.Find("GameEngine").GetComponent<GameEngine>();

        return gameEnginge;
    }

    void Start() {
        initOnStart();
    }

    protected virtual void initOnStart() {
        gameEnginge = transform.parent.parent.GetComponent<GameEngine>();
        initPlayerData();
        calculateInitialEnergy();
     
    }

    protected void initPlayerData() {
        GameManager gm = GameManager.findGameManager();
        playerManagerData =  gm.getPlayerManagerData(fraction);
        handlePlayerManagerDataLoaded();
    }

    protected virtual void handlePlayerManagerDataLoaded() {
        getGameEngine().updatePlayerMoney(getMoney());
        applyPlayerDataToGUI();
    }

    public PlayerManagerData getPlayerManagerData() {
        return playerManagerData;
    }

   protected  void applyPlayerDataToGUI() {
        gameEnginge.updateTechnologyCounters(playerManagerData.specialTechnologyCounters);
      
    }

    void Update() {

    }

    public void notifyEnemyKilled() {
        enemiesToKillNumber--;
        Debug.Log("New value: " + enemiesToKillNumber);
    }

    /// <summary>
    /// For OBJECTS_DESTROYED the player wins when every target slot is cleared, or when no
    /// remaining target's unitData is named "BaseData". For example, [null, base, bunker] is not a
    /// win, but [null, null, bunker] is. For NUMBER_ENEMIES_KILLED the player wins once
    /// notifyEnemyKilled has brought the counter to zero, which takes four calls at the default of
    /// 4.
    /// </summary>
    protected  bool checkPlayerWon() {
        int numberUnitsSieged = 0;
        int baseDestroyedNum = 0;
        if (currentWonCondition == WonCondition.OBJECTS_DESTROYED) {
            for (int i = 0; i < targetToDestroy.Length; i++) {
                if (targetToDestroy[i] == null)
                    numberUnitsSieged++;
                else if (targetToDestroy[i].unitData.name == "BaseData") {
                    baseDestroyedNum++;
                }

            }

   
            return (numberUnitsSieged == targetToDestroy.Length) || baseDestroyedNum == 0;
     
          
        }
        
        if  (currentWonCondition == WonCondition.NUMBER_ENEMIES_KILLED) {
            if (enemiesToKillNumber <= 0) {
                return true;
            }
        }

        

        return false;
    }

    public virtual bool isAIPlayerManager() {
        return false;
    }

   /// <summary>
   /// Runs only once and tags every child group with this player's color.
   /// </summary>
   protected void ensureUnits() {
        if (units == null) {
            MapUnitGroup[] unts = GetComponentsInChildren<MapUnitGroup>();
            units = new List<MapUnitGroup>();
            units.AddRange(unts);
            foreach (MapUnitGroup un in units) {
                un.playerColor = fraction;
            }
        }
    }

    /// <summary>
    /// Weights [0.5, 0.3, 0.2] become [0.5, 0.8, 1.0]; no running sums are built when the weights
    /// array is empty.
    /// </summary>
    protected virtual  void initOnAwake() {
        ensureUnits();
        if (destinationProbabilities.Length > 0) {
            accumulativeProbs = new float[destinationProbabilities.Length];
            accumulativeProbs[0] = destinationProbabilities[0];
            for (int i = 1; i < accumulativeProbs.Length; i++) {
                accumulativeProbs[i] = accumulativeProbs[i - 1] + destinationProbabilities[i];
            }
        }
    }

    /// <summary>
    /// The scan starts at a random index and wraps around, so each unit is checked once. For
    /// example, 5 units and Random.value 0.7 check indices 3, 4, 0, 1, 2. Random.value can be 1,
    /// which gives idx equal to Count, and the modulo wraps it back to 0. Planes without a model
    /// are skipped unless includeInactivePlanes is true. The result is null when nothing matches or
    /// the list is empty.
    /// </summary>
    public MapUnitGroup getRandomAliveUnit(List<UnitType> utypes, bool includeInactivePlanes) {
        ensureUnits();
        int idx = (int)(Random.value * units.Count);

        for (int i = 0; i < units.Count; i++) {
            if (units[(idx + i) % units.Count].isAlive() && utypes.Contains(units[(idx + i) % units.Count].getUnitType())) {
                if (!includeInactivePlanes && units[(idx + i) % units.Count].isPlane() && !units[(idx + i) % units.Count].hasModel())
                    continue;
                return units[(idx + i) % units.Count];
            }
        }


        return null;

    }

    public virtual void startBattle() {
        Debug.Log("Starting moving units: " + units.Count);
        foreach (MapUnitGroup un in units) {
            un.startMove();
        }
    }

    public void updateIcons() {
        foreach (MapUnitGroup un in units) {
            un.updateIcon();
        }
    }

    /// <summary>
    /// Loads player data on demand, so the factor can be read before Start has run.
    /// </summary>
    public float getTechnologyLevelFactor(TechnologyType tt) {
        if(playerManagerData == null)
             initPlayerData();
        
        return playerManagerData.technologyLevels.getTechnologyFactor(tt);
    }

    /// <summary>
    /// Spawns the copy at a random point of the spawn area at spawnHeight, parents it under this
    /// manager and registers it, so counts, energy sums and startBattle include it.
    /// </summary>
    protected virtual MapUnitGroup placeRandomlyUnit(MapUnitGroup unitPrefab) {
        int idxArea;
        Vector3 posToSpawn = spawnArea.getRandomPoint(spawnHeight, out idxArea);
        GameObject instance = (GameObject)Instantiate(unitPrefab.gameObject, posToSpawn,
      Quaternion.identity);
        instance.transform.parent = transform;
        MapUnitGroup tt = instance.GetComponent<MapUnitGroup>();
        tt.unitDynamicallySpawned();
        units.Add(tt);
        return tt;
    }

    public void persistData() {
        playerManagerData.persist(fraction);
    }

    public void persistMoney() {
        playerManagerData.persistMoney(fraction);
    }

    public bool tryUpgrading(TechnologyType technologyType) {
        return playerManagerData.spendMoneyOnUpgrade(technologyType);
    }

    public bool  spendMoney(int val) {
        return playerManagerData.spendMoney(val);
    }
}
