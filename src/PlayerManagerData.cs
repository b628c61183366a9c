/*
 * Holds one side's money, experience, per-item special counters and technology levels. PlayerPrefs
 * keys are built as prefix|index|color, for example "DW_COUNTER|2|RED". Spending methods save at
 * once, while increaseMoney and increaseExperience change only memory until persist is called.
 * getPersistString and importDataFromStringArray use a pipe-separated text form.
 */
using UnityEngine;

public enum PlayerColor { GREEN, RED};

public class PlayerManagerData  {

    public int money;
    public int experience;
    public TechnologyLevels technologyLevels;
    /// <summary>
    /// Indexed by (int)TechnologyType, so the four slots line up with MINE, FOG, BOMBS and HEALT.
    /// </summary>
    public int[] specialTechnologyCounters;

    protected PlayerColor fraction;
    protected int initSpecialNumber = 2;

    protected string MONEY_KEY = "DW_MONEY";
    protected string EXPERIENCE_KEY = "DW_EXP";
    protected string SPECIAL_COUNTER_KEY = "DW_COUNTER";
    protected string TECHNOLOGY_LEVELS_KEY = "DW_TECHNOLOGY";


    public PlayerManagerData(int initMoney, int initExp, TechnologyLevels techs, PlayerColor cl ) {
        money = initMoney;
        experience = initExp;
        technologyLevels = techs;
        specialTechnologyCounters = new int[4];

        for (int i = 0; i < specialTechnologyCounters.Length; i++) {
            specialTechnologyCounters[i] = initSpecialNumber;
        }
        setFraction(cl);
    }

    public static string separator = "|";

    protected void setFraction(PlayerColor cl) {
        fraction = cl;
    }

    public void persistMoney(PlayerColor col) {
        PlayerPrefs.SetInt(MONEY_KEY + separator + col, money);
    }
    public void persist(PlayerColor col) {
        persistMoney(col);
        PlayerPrefs.SetInt(EXPERIENCE_KEY + separator + col, experience);
        for (int i = 0; i < specialTechnologyCounters.Length; i++) {
            PlayerPrefs.SetInt(SPECIAL_COUNTER_KEY + separator + i + separator + col, specialTechnologyCounters[i]);
        }
        technologyLevels.persist(TECHNOLOGY_LEVELS_KEY, col);
    }

    /// <summary>
    /// Produces text such as "GREEN|200|2:2:2:2|1:1:1:1:1:1:1:1". Experience is not part of this
    /// text.
    /// </summary>
    public string getPersistString() {
        string technoProps = string.Empty;
        for (int i = 0; i < specialTechnologyCounters.Length; i++) {
            technoProps += specialTechnologyCounters[i];
            if (i != specialTechnologyCounters.Length - 1)
                technoProps += ":";
        }
        return (string.Empty + fraction + separator +
            money + separator +
           technoProps+ separator +
            technologyLevels.getPersistString() );

    }

    /// <summary>
    /// Expects the pipe-split form of getPersistString. Index 0 (the color) is skipped, then money,
    /// the colon-separated counters and the technology levels are read. Any part that is not a
    /// number makes int.Parse throw.
    /// </summary>
    public void importDataFromStringArray(string[] datas) {
                money = int.Parse(datas[1]);

                string[]  techoNumber = datas[2].Split(':');
                for (int i = 0; i < techoNumber.Length; i++) {
                    specialTechnologyCounters[i]= int.Parse(techoNumber[i]);
            }

        
                
                string[] techLevels = datas[3].Split(':');
                int[] techLevs = new int[techLevels.Length];
                for (int i = 0; i < techLevs.Length; i++) {
                    techLevs[i] = int.Parse(techLevels[i]);
                }

                technologyLevels.setTechnologyCounters(techLevs);
        }

        /// <summary>
        /// Values that have never been saved fall back to 200 money, 0 experience, 2 per counter
        /// and level 1 for each technology.
        /// </summary>
        public void loadFromPrefs(PlayerColor col) {
      
        money = PlayerPrefs.GetInt(MONEY_KEY + separator + col, 200);
        experience = PlayerPrefs.GetInt(EXPERIENCE_KEY + separator + col, 0);
        for (int i = 0; i < specialTechnologyCounters.Length; i++) {
            specialTechnologyCounters[i] = PlayerPrefs.GetInt(
            SPECIAL_COUNTER_KEY + separator + i + separator + col, initSpecialNumber);
        }

        technologyLevels.loadFromPrefs(TECHNOLOGY_LEVELS_KEY, col);
    }

    /// <summary>
    /// Changes the counter in memory only, unlike decreaseSpecialItemNumber, which saves the new
    /// value at once.
    /// </summary>
    public void increaseSpecialItemNumber(TechnologyType type, int val) {
        specialTechnologyCounters[(int)type] += val;
        
    }


    public void decreaseSpecialItemNumber(TechnologyType type, int val) {
        specialTechnologyCounters[(int)type] -= val;
        int pos = (int)(type);
        PlayerPrefs.SetInt(SPECIAL_COUNTER_KEY + separator + pos + separator + fraction, specialTechnologyCounters[pos]);
    }

    public void increaseExperience(int val) {
        experience += val;
    }

    public void increaseMoney(int mon) {
        money += mon;
    }

    /// <summary>
    /// Money changes only when enough is available, so a failed call leaves both memory and saved
    /// prefs unchanged.
    /// </summary>
    public bool  spendMoney(int val) {
        if (money >= val) {
            money -= val;
            persistMoney(fraction);
            return true;
        }
        return false;
    }

    /// <summary>
    /// The cost is (current level + 1) × 30; for example, level 1 costs 60. After the upgrade, the
    /// new level and the remaining money are saved together.
    /// </summary>
    public bool spendMoneyOnUpgrade(TechnologyType type) {
        float currlevel = technologyLevels.getTechnologyLevel(type);
        float needMoney = TechnologyLevels.getRequiredMoneyForUpgrade(currlevel+1, type);
        Debug.Log("Money: " + money + " val "+needMoney);
        if(money >= needMoney){
            money -= (int)needMoney;
            technologyLevels.upgradeToNextLevel(type);
            technologyLevels.persist(TECHNOLOGY_LEVELS_KEY,fraction);
            persistMoney(fraction);
            return true;
        }



        return false;
    }

    public bool spendMoneyOnItem(TechnologyType type, int price) {

        if (money >= price) {
            money -= price;
            increaseSpecialItemNumber(type, 1);
            // The new counter and the spent money are saved at once.
            PlayerPrefs.SetInt(SPECIAL_COUNTER_KEY + separator + ((int)type) + separator + fraction, specialTechnologyCounters[((int)type)]);
            persistMoney(fraction);
            return true;
        }

        return false;
    }

}
