/*
 * Runs a computer-controlled player. On awake it shuffles a queue of unit prefabs to spawn and
 * splits its AI unit groups into attackers and defenders. Once the battle has started, Update
 * spawns the head of listToSpawn after a jittered delay, then schedules the next one.
 * setNextTimeout and checkSpawn both work on element 0, so the queue order is the spawn order. The
 * to-kill count sent to the game engine is live units plus queued units, refreshed at start and on
 * each killed removal.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
public class AIPlayerManager : PlayerManager
{
    /// <summary>
    /// Paired by index with spawnTimeouts in randomizeToSpwan, so spawnTimeouts needs at least as
    /// many entries as this array.
    /// </summary>
    public AIMapUnitGroup[] unitsToShow;
    public float[] spawnTimeouts;
    /// <summary>
    /// Half-width of a uniform jitter on each spawn delay: a delay of 10 with variety 2 spawns
    /// between 8 and 12 seconds after scheduling.
    /// </summary>
    public float spawnNextVarietyTime;

    /// <summary>
    /// Absolute Time.time after which checkSpawn places the head of listToSpawn.
    /// </summary>
    protected float nextSpawnTimeout;
    /// <summary>
    /// Queue entry; timeToSpawn is added to the current time when the entry reaches the head, so it
    /// is a delay after the previous spawn, not after battle start.
    /// </summary>
    protected class UnitToSpawn
    {
        public float timeToSpawn;
        public MapUnitGroup unit;

        public UnitToSpawn(float t, MapUnitGroup un)
        {
            timeToSpawn = t;
            unit = un;
        }
    }
    protected List<UnitToSpawn> listToSpawn;

    /// <summary>
    /// Stays false until startBattle, and becomes false again once the queue is empty, which stops
    /// handleSpawing from touching listToSpawn.
    /// </summary>
    protected bool shouldSpawnNext;

    protected float timeBattleStarted;
    /// <summary>
    /// Drawn uniformly between the min and max below; with both defaults at 0.5 it is always 0.5.
    /// </summary>
    protected float attackToDefendFactor;
    public float attackToDefendFactorMin = 0.5f;
    public float attackToDefendFactorMax = 0.5f;
    /// <summary>
    /// Units whose role is NOT_SET are pooled. A random attackersNumber of them become ATTACKER
    /// with a random destination, and the rest become DEFENDER. Units already marked DEFENDER get
    /// fresh orders instead: planes get targets from getRandomUnitsAndDestination, and others get a
    /// destination. Units already ATTACKER are left alone.
    /// </summary>
    protected void scheduleAttackersAndDefenders()
    {
        attackToDefendFactor = (attackToDefendFactorMax - attackToDefendFactorMin) * UnityEngine.Random.value+attackToDefendFactorMin;
        // The share is taken of all units, not only the unassigned ones, and truncated: factor 0.5
        // with 7 units gives 3. The loop below stops early if fewer candidates exist.
        int attackersNumber = (int)(attackToDefendFactor * units.Count);
        Debug.Log("Has attackers number: " + attackersNumber);
        List<MapUnitGroup> defendersCandidats = new List<MapUnitGroup>();
        for (int i = 0; i < units.Count; i++)
        {
            if (units[i] is AIMapUnitGroup)
            {
                if (((AIMapUnitGroup)units[i]).unitRole==AIUnitRole.NOT_SET)
                {
                    defendersCandidats.Add(units[i]);
                }
                else if (((AIMapUnitGroup)units[i]).unitRole == AIUnitRole.DEFENDER)
                {
                    if (units[i] is AIPlaneMapUnitGroup)
                    {
                        Debug.Log("HANDLING PLANEEEE -----------------");
                        AIPlaneMapUnitGroup aipg = (AIPlaneMapUnitGroup)units[i];
                        aipg.setTransformsToKill(getRandomUnitsAndDestination(aipg.getTypesToAttack(), 5));
                    }
                    else
                    {
                        Debug.Log("Setting destination :) ");
                        ((AIMapUnitGroup)units[i]).setDestination(getRandomDestination());
                    }
                }
            }
        }
        // Picks without replacement, so no group is made an attacker twice.
        for (int j = 0; j < attackersNumber && defendersCandidats.Count > 0; j++)
        {
            // Random.value can return 1.0, which would make index equal to Count, so it is capped.
            int index = Mathf.Min((int)(UnityEngine.Random.value * defendersCandidats.Count), defendersCandidats.Count - 1);
            AIMapUnitGroup el = (AIMapUnitGroup)defendersCandidats[index];
            defendersCandidats.RemoveAt(index);
            el.setRole(AIUnitRole.ATTACKER);
            Debug.Log("Attacker set");
            el.setDestination(getRandomDestination());
        }
        // The candidates left over become defenders, but no destination is set for them here.
        for (int j = 0; j < defendersCandidats.Count; j++)
        {
            Debug.Log("Defender set");
            ((AIMapUnitGroup)defendersCandidats[j]).setRole(AIUnitRole.DEFENDER);
        }
    }
    /// <summary>
    /// First flags every AI unit that targets destUn to choose a new target. Then each idle
    /// defender attacks with probability own units / (own units + enemy's alive units). For
    /// example, 6 own units against 4 alive enemies gives 0.6, and no alive enemies gives 1.
    /// </summary>
    public void updateUnitsTargets(MapUnitGroup destUn, PlayerManager enemyOwner)
    {

        Debug.Log("AI player manager checking new targets");
        foreach (MapUnitGroup unit in units)
        {
            if (unit is AIMapUnitGroup && ((AIMapUnitGroup)unit).hasTarget(destUn))
            {
                Debug.Log("AI unit changing the target!");
                ((AIMapUnitGroup)unit).setNewTarget(true);
            }
        }

        float probabilityOfAttack = 0.0f;
        int allyNumber = enemyOwner.getAliveUnitsNumber();
        if (allyNumber == 0)
        {
            probabilityOfAttack = 1f;
        }
        else
        {
            probabilityOfAttack = (float)(units.Count) / (float)(units.Count + allyNumber);
        }
        foreach (MapUnitGroup unit in units)
        {
            if (unit is AIMapUnitGroup)
            {
                AIMapUnitGroup aiUnit = (AIMapUnitGroup)unit;
                if (aiUnit.isDefender() && aiUnit.hasNoTarget())
                {
                    float chance = UnityEngine.Random.value;
                    if (chance < probabilityOfAttack)
                    {
                        Transform newTarget = getRandomDestination();
                        MapUnitGroup mug = newTarget.GetComponent<MapUnitGroup>();
                        // A random destination this unit cannot attack is dropped, so the defender
                        // stays idle until a later call.
                        if (unit != null && !aiUnit.canAttackUnit(mug))
                        {
                            newTarget = null;
                        }
                        if (newTarget != null)
                        {
                            aiUnit.setAttackDestination(newTarget, true);
                        }

                    }
                }
            }
        }
    }


    

    /// <summary>
    /// randomizeToSpwan has to run here, before initOnStart, because initOnStart reads
    /// listToSpawn.Count.
    /// </summary>
    protected override void initOnAwake()
    {
        base.initOnAwake();


        randomizeToSpwan();
        scheduleAttackersAndDefenders();
        shouldSpawnNext = false;
    }

    public override void increaseMoney(int val)
    {
        this.playerManagerData.increaseMoney(val);
    }
    protected override void handlePlayerManagerDataLoaded()
    {
    }

    protected override void initOnStart()
    {
        base.initOnStart();
        // Queued units count as still to be killed, so the total covers present and future units.
        gameEnginge.updateToKillNumber(units.Count + listToSpawn.Count);

    }
    public override void startBattle()
    {
        base.startBattle();
        timeBattleStarted = Time.time;
        // Returns false when nothing is queued, so spawning never starts.
        shouldSpawnNext = setNextTimeout();

    }
    /// <summary>
    /// Tries each of 4 technology types once, in cyclic order from a random start, and stops at the
    /// first successful upgrade. The cast maps (startPos + i) % 4 to enum values 4 to 7: startPos 2
    /// tries 6, 7, 4, 5.
    /// </summary>
    public bool checkRandomTechnologyLevelUpdate()
    {
        int techCount = 4;
        int startPos = (int)(UnityEngine.Random.value * techCount);
        for (int i = 0; i < techCount; i++)
        {

            TechnologyType tt = (TechnologyType)((startPos + i) % techCount + 4);
            Debug.Log("AI player trying upgrading: " + tt);
            if (tryUpgrading(tt))
            {
                Debug.Log("Upgraded!");
                return true;
            }
        }
        return false;


    }
    protected bool isTechnologyLevel(TechnologyType tt)
    {
        return tt == TechnologyType.BUILDINGS || tt == TechnologyType.INFANTRY
            || tt == TechnologyType.PLANES || tt == TechnologyType.WEHICLES;
    }
    protected bool setNextTimeout()
    {
        if (listToSpawn != null && listToSpawn.Count > 0)
        {
            // The result is the current time plus the head's delay plus a value in
            // [-spawnNextVarietyTime, spawnNextVarietyTime], from Random.value * 2v - v.
            nextSpawnTimeout= Time.time + listToSpawn[0].timeToSpawn + UnityEngine.Random.value * spawnNextVarietyTime * 2 - spawnNextVarietyTime;

            return true;
        }
        return false;
    }
    protected void handleSpawing()
    {
        // Each successful spawn reschedules from the new head; if the queue is now empty,
        // shouldSpawnNext goes false.
        if (gameEnginge.isBattleStarted() && shouldSpawnNext)
        {
            if (checkSpawn())
            {
                shouldSpawnNext = setNextTimeout(); ;
            }
        }
    }
    void Update()
    {
        handleSpawing();
    }
    /// <summary>
    /// Callers ensure listToSpawn is non-empty through shouldSpawnNext, since element 0 is read
    /// unchecked.
    /// </summary>
    protected bool checkSpawn()
    {
        if (Time.time > nextSpawnTimeout)
        {
            placeRandomlyUnit(listToSpawn[0].unit);
            listToSpawn.RemoveAt(0);
            return true;
        }
        return false;

    }
    /// <summary>
    /// Shuffles by repeatedly taking a random remaining element, so every configured unit is queued
    /// exactly once. The Min guards against Random.value returning 1.0.
    /// </summary>
    protected void randomizeToSpwan()
    {
        listToSpawn = new List<UnitToSpawn>();
        List<UnitToSpawn> elems = new List<UnitToSpawn>();
        for (int i = 0; i < unitsToShow.Length; i++)
        {
            elems.Add(new UnitToSpawn(spawnTimeouts[i],unitsToShow[i]));
        }


        while (elems.Count > 0)
        {
            int ind = Mathf.Min((int)(UnityEngine.Random.value * elems.Count), elems.Count - 1);
            listToSpawn.Add(elems[ind]);
            elems.RemoveAt(ind);
        }
    }
    protected override MapUnitGroup placeRandomlyUnit(MapUnitGroup unitPrefab)
    {
        Vector3 pos;
        // The cast throws unless spawnArea is a ComplexSpawnArea, and the prefab must carry an
        // AIMapUnitGroup for the casts below.
        BetweenPointCube bpc = ((ComplexSpawnArea)spawnArea).getRandomPointAndBetweenArea(spawnHeight, out pos);
        GameObject obj = (GameObject)Instantiate(unitPrefab.gameObject, pos, Quaternion.identity);

        obj.transform.parent = this.transform;
        MapUnitGroup mug = obj.GetComponent<MapUnitGroup>();

        mug.unitDynamicallySpawned();
        if (bpc != null)
        {
            ((AIMapUnitGroup)mug).setBetweenArea(bpc);
        }
        ((AIMapUnitGroup)mug).setAttackDestination(getRandomDestination(), false);

        // Added to units so it counts toward the to-kill total and the attack probability.
        units.Add(mug);
        return mug;
    }

    public override bool isAIPlayerManager()
    {
        return true;
    }

    public override void removeUnit(MapUnitGroup unit,bool handleKilled)
    {
        base.removeUnit(unit,handleKilled);
        if (handleKilled)
        {
            // Only killed removals refresh the count; other removals leave the engine's number
            // unchanged.
            int toKillNum = units.Count + this.listToSpawn.Count;
            gameEnginge.updateToKillNumber(toKillNum);
        }
    }
}
