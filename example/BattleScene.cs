using System.IO;
using System.Text;
using UnityEngine;

/// <summary>Every level and intro index: the battlefield, its two sides and the battle GUI.</summary>
static class BattleScene
{
	public static void Create(Game game, int campaign, int slot) { }
	public static void SpecialPrefabs(Game game, GameManager gm) { }
	public static void Drop(Game game, TextWriter output, string item, Vector2 at) { }
	public static void LookUnits(StringBuilder sb) { }
}
