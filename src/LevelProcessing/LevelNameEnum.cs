/*
 * Lists levels by implicit position, so NONE is 0, the enum's default value.
 */
namespace CurseOfTheCrescentIsleDX.LevelProcessing
{
	public enum LevelNameEnum
	{
		NONE,
		/// <summary>
		/// Level4Part6 and Level4Part7 are 1 and 2, ahead of Level4Part1 at 43, so numeric order
		/// does not follow the part numbers.
		/// </summary>
		Level4Part6,
		Level4Part7,
		BossRoom1,
		BossRushLevel2Part6,
		BossRushLevel3Part7,
		BossRushLevel4Part7,
		DemoEnd,
		Level1BottomBossRoom,
		Level1Outside,
		Level1OutsideShaking,
		Level1Part1,
		Level1Populated1,
		Level1ThroneRoom1,
		Level1Tower,
		Level1TowerBottom,
		Level1TowerBottom2,
		Level1TowerExterior,
		Level1TowerShaking,
		Level1TowerTop,
		Level1TowerTopSecret,
		Level1TowerTopSecret2,
		Level1Update1,
		Level2Part1,
		Level2Part2,
		Level2Part3,
		Level2Part4,
		Level2Part5,
		Level2Part6,
		Level2Populated1,
		Level2Secret,
		Level2ThroneRoom1,
		Level3Part1,
		Level3Part2,
		Level3Part3_1,
		Level3Part3_2,
		Level3Part4,
		Level3Part5,
		Level3Part6,
		Level3Part7,
		Level3Populated1,
		Level3Secret,
		Level3ThroneRoom1,
		Level4Part1,
		Level4Part2,
		Level4Part3,
		Level4Part4,
		Level4Part5,
		//The Gems stages.
		PQ1_0,
		/// <summary>
		/// PQ1_n is 48 plus n, so PQ1_5 is 53, and PQTestStage is 65.
		/// </summary>
		PQ1_1, PQ1_2, PQ1_3, PQ1_4, PQ1_5, PQ1_6, PQ1_7, PQ1_8,
		PQ1_9, PQ1_10, PQ1_11, PQ1_12, PQ1_13, PQ1_14, PQ1_15, PQ1_16,
		PQTestStage
	}
}
