/*
 * Tests PlayerManagerData directly, without frames. The constructor runs once per test and points
 * PlayerPrefs at a fresh file, because buying and upgrading also write to prefs. The assembly
 * attribute turns off parallel runs, since PlayerPrefs and EngineHost are static and shared.
 */
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The player's data classes, which need no frames.
public class DataTests
{
	/// <summary>
	/// GetTempFileName creates the file empty, and PlayerPrefs.Reload reads an empty file as a
	/// store with no keys.
	/// </summary>
	public DataTests() {
		EngineHost.Log = null;
		EngineHost.SetPrefsFile(Path.GetTempFileName());
	}

	[Fact]
	public void PersistStringReadsBackIntoTheSameMoneyCountersAndLevels() {
		// Each of the four item counters starts at 2, so buying FOG raises index 1 to 3.
		PlayerManagerData data = new PlayerManagerData(500, 0, new TechnologyLevels(), PlayerColor.GREEN);
		data.spendMoneyOnItem(TechnologyType.FOG, 40);
		data.spendMoneyOnUpgrade(TechnologyType.PLANES);
		string persisted = data.getPersistString();
		Assert.StartsWith("GREEN|", persisted);

		PlayerManagerData read = new PlayerManagerData(0, 0, new TechnologyLevels(), PlayerColor.GREEN);
		read.importDataFromStringArray(persisted.Split('|'));

		Assert.Equal(data.money, read.money);
		Assert.Equal(new[] { 2, 3, 2, 2 }, read.specialTechnologyCounters);
		// Upgrading PLANES moves it from 1 to 2, and INFANTRY stays at 1.
		Assert.Equal(2f, read.technologyLevels.getTechnologyLevel(TechnologyType.PLANES));
		Assert.Equal(1f, read.technologyLevels.getTechnologyLevel(TechnologyType.INFANTRY));
	}

	[Fact]
	public void BuyingAnItemRaisesOnlyItsCounterAndIsRefusedWithoutMoney() {
		PlayerManagerData data = new PlayerManagerData(100, 0, new TechnologyLevels(), PlayerColor.GREEN);
		// 100 - 60 leaves 40; BOMBS is counter index 2.
		Assert.True(data.spendMoneyOnItem(TechnologyType.BOMBS, 60));
		Assert.Equal(new[] { 2, 2, 3, 2 }, data.specialTechnologyCounters);
		Assert.Equal(40, data.money);
		// With 40 left, a 60 MINE purchase is refused, and neither the counters nor the money
		// change.
		Assert.False(data.spendMoneyOnItem(TechnologyType.MINE, 60));
		Assert.Equal(new[] { 2, 2, 3, 2 }, data.specialTechnologyCounters);
		// The purchase also went to prefs, under the key DW_COUNTER, the counter index and the
		// colour.
		Assert.Equal(3, PlayerPrefs.GetInt("DW_COUNTER|2|GREEN", 0));
	}

	[Fact]
	public void AnUpgradeCostsTheNextLevelTimesThirtyAndRaisesOnlyThatTechnology() {
		PlayerManagerData data = new PlayerManagerData(100, 0, new TechnologyLevels(), PlayerColor.RED);
		// The first upgrade costs (1 + 1) × 30 = 60, so 100 becomes 40. The next would cost 3 × 30
		// = 90, which is more than 40, so it is refused.
		Assert.True(data.spendMoneyOnUpgrade(TechnologyType.WEHICLES));
		Assert.Equal(40, data.money);
		Assert.Equal(2f, data.technologyLevels.getTechnologyLevel(TechnologyType.WEHICLES));
		Assert.Equal(1f, data.technologyLevels.getTechnologyLevel(TechnologyType.BUILDINGS));
		Assert.False(data.spendMoneyOnUpgrade(TechnologyType.WEHICLES));
		Assert.Equal(40, data.money);

		// AIPlayerManager upgrades the unit technologies at TechnologyType 4..7.
		Assert.Equal(TechnologyType.INFANTRY, (TechnologyType)4);
		Assert.Equal(TechnologyType.BUILDINGS, (TechnologyType)7);
	}
}
