/*
 * Keeps eight float levels, one per TechnologyType and each starting at 1. It turns a level into
 * an effect multiplier and an upgrade price, and loads and saves levels through PlayerPrefs or
 * colon-joined text.
 */
using UnityEngine;

public enum TechnologyType { MINE, FOG, BOMBS, HEALT, INFANTRY, WEHICLES, PLANES, BUILDINGS };

public class TechnologyLevels {

    private float[] technologyLevels;
    private int technologyNumber = 8;
    private float technologyImprovementSpeed = 30f;
    public  TechnologyLevels() {
        technologyLevels = new float[technologyNumber];
        for (int i = 0; i < technologyLevels.Length; i++)
            technologyLevels[i] = 1;
    }
    public static float CURE_BASE = 6;
    public static float MINE_DEMAGE_BASE = 3;
    public static float AIRRAID_DEMAGE_BASE = 2;

    /// <summary>
    /// Copies the first eight values, so techs must hold at least eight entries.
    /// </summary>
    public void setTechnologyCounters(int[] techs) {
        for (int i = 0; i < technologyLevels.Length; i++) {
            technologyLevels[i] = techs[i];
        }
    }

    public  void upgradeToNextLevel(TechnologyType type) {
        technologyLevels[(int)type] ++;
    }

    /// <summary>
    /// The price depends only on the level: 30 per level, so reaching level 3 costs 90.
    /// </summary>
    public static float getRequiredMoneyForUpgrade(float  nextLevel, TechnologyType type) { 
        return nextLevel * 30f;
    }

    public float getTechnologyLevel( TechnologyType type) {
        return technologyLevels[(int)type];
    }

    /// <summary>
    /// Each level above 1 adds one thirtieth; for example, level 4 gives 1 + 3/30 = 1.1.
    /// </summary>
    public float  getTechnologyFactor(TechnologyType type) {
        float factor = 1 + (getTechnologyLevel(type) - 1) / technologyImprovementSpeed;
        return factor;
    }

    /// <summary>
    /// Factor after one more upgrade; for example, level 4 gives 1 + 4/30 ≈ 1.133.
    /// </summary>
    public float getNextTechnologyFactor(TechnologyType type) {
        float factor = 1 + (getTechnologyLevel(type))/ technologyImprovementSpeed;
        return factor;
    }

    public void persist(string key, PlayerColor plCl) {
        for (int i = 0; i < technologyLevels.Length; i++) {
            PlayerPrefs.SetFloat(key + PlayerManagerData.separator + i + PlayerManagerData.separator + plCl, technologyLevels[i]);
        }
    }

    public string getPersistString() {
        string techoString = string.Empty;
        
        for (int i = 0; i < technologyLevels.Length; i++) {
            techoString +=  technologyLevels[i];
            if (i != technologyLevels.Length - 1)
                techoString += ":";
        }
        return techoString;
    }

    /// <summary>
    /// A level that has never been saved loads as 1, matching the constructor's starting value.
    /// </summary>
    public void loadFromPrefs(string key, PlayerColor plCl) {
        for (int i = 0; i < technologyLevels.Length; i++) {
            float val = PlayerPrefs.GetFloat(key + PlayerManagerData.separator + i + PlayerManagerData.separator + plCl, 1);
            technologyLevels[i] = val ;
        }
    }
}
