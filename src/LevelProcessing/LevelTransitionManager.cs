/*
 * Translates between four-letter stage codes and LevelNameEnum values, and answers two yes/no
 * questions about a stage. getStageName and getCode hold the same code table in two mirrored
 * switches, so getStageName(getCode(s)) gives back s for every stage that both list; for example
 * Level2Part4 gives "HRSH", and "HRSH" gives Level2Part4. isEcho and getCanGrab each test a stage
 * against a fixed set. The class keeps no state, so its methods can be called in any order.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CurseOfTheCrescentIsleDX.LevelProcessing
{
    public static class LevelTransitionManager
    {
        /// <summary>
        /// Matching is exact and case-sensitive: "HRSH" gives Level2Part4, but "hrsh", an unlisted
        /// code, null and "" all reach the default branch and end as NONE. A switch on a null
        /// string goes to default rather than throwing. Any code added here must also be added to
        /// getCode, or the round trip between the two methods stops holding for that stage.
        /// </summary>
        public static LevelNameEnum getStageName(string code)
        {
            // NONE is the result whenever neither a case nor the default search finds the code.
            LevelNameEnum levelNameOut = LevelNameEnum.NONE;
            switch (code)
            {
                case "HOME":
                    return LevelNameEnum.Level1Update1;
                case "THIS":
                    return LevelNameEnum.Level1Tower;
                case "COFY":
                    return LevelNameEnum.Level1Outside;
                case "MTCH":
                    return LevelNameEnum.Level1TowerTop;
                case "BLRG":
                    return LevelNameEnum.Level1TowerTopSecret;
                case "FLTG":
                    return LevelNameEnum.Level1OutsideShaking;
                case "MTMT":
                    return LevelNameEnum.Level1TowerShaking;
                case "WHAT":
                    return LevelNameEnum.Level1TowerBottom;
                case "FLIP":
                    return LevelNameEnum.Level1TowerBottom2;
                case "TETH":
                    return LevelNameEnum.Level1BottomBossRoom;
                case "GAMS":
                    return LevelNameEnum.Level1TowerTopSecret2;
                case "PRCY":
                    return LevelNameEnum.Level1Populated1;
                case "KNGT":
                    return LevelNameEnum.Level1ThroneRoom1;
                case "CAPS":
                    return LevelNameEnum.Level2Part1;
                case "LOCK":
                    return LevelNameEnum.Level2Part2;
                case "TIDE":
                    return LevelNameEnum.Level2Part3;
                case "HRSH":
                    return LevelNameEnum.Level2Part4;
                case "TRDS":
                    return LevelNameEnum.Level2Part5;
                case "BRII":
                    return LevelNameEnum.Level2Part6;
                case "BROS":
                    return LevelNameEnum.Level2Secret;
                case "MEOW":
                    return LevelNameEnum.Level2ThroneRoom1;
                case "KNRD":
                    return LevelNameEnum.Level2Populated1;
                case "BEAR":
                    return LevelNameEnum.Level3Part1;
                case "WOLF":
                    return LevelNameEnum.Level3Part2;
                case "MOSS":
                    return LevelNameEnum.Level3Part3_1;
                case "GRFN":
                    return LevelNameEnum.Level3Part3_2;
                case "XPRT":
                    return LevelNameEnum.Level3Part4;
                case "TREE":
                    return LevelNameEnum.Level3Part7;
                case "FRTH":
                    return LevelNameEnum.Level3Secret;
                case "REEF":
                    return LevelNameEnum.Level3ThroneRoom1;
                case "LNCN":
                    return LevelNameEnum.Level3Populated1;
                case "SLEP":
                    return LevelNameEnum.Level4Part1;
                case "RSBD":
                    return LevelNameEnum.Level4Part2;
                case "BREH":
                    return LevelNameEnum.Level4Part3;
                case "SWRY":
                    return LevelNameEnum.Level4Part4;
                case "YORK":
                    return LevelNameEnum.Level4Part5;
                case "DUSK":
                    return LevelNameEnum.Level4Part6;
                case "BOSS":
                    return LevelNameEnum.Level4Part7;
                default:
                    // Every other code that getCode shows leads to its own stage.
                    foreach (LevelNameEnum stageName in Enum.GetValues(typeof(LevelNameEnum)))
                    {
                        // The null and empty checks keep a blank code from matching the "" that
                        // getCode returns for stages it has no code for, such as BossRoom1 or the
                        // PQ1 stages.
                        if (code != null && code != "" && getCode(stageName) == code)
                            return stageName;
                    }
                    return levelNameOut;
            }
        }
        /// <summary>
        /// Inverse of getStageName. A stage absent from this switch, such as NONE, BossRoom1 or
        /// PQ1_0, gets "", and getStageName turns "" back into NONE rather than into that stage.
        /// </summary>
        public static string getCode(LevelNameEnum stageName)
        {
            // The empty string is the "no code" result and the only value that default returns.
            string n = "";
            switch (stageName)
            {
                case LevelNameEnum.Level1Update1:
                    return "HOME";
                case LevelNameEnum.Level1Tower:
                    return "THIS";
                case LevelNameEnum.Level1Outside:
                    return "COFY";
                case LevelNameEnum.Level1TowerTop:
                    return "MTCH";
                case LevelNameEnum.Level1TowerTopSecret:
                    return "BLRG";
                case LevelNameEnum.Level1OutsideShaking:
                    return "FLTG";
                case LevelNameEnum.Level1TowerShaking:
                    return "MTMT";
                case LevelNameEnum.Level1TowerBottom:
                    return "WHAT";
                case LevelNameEnum.Level1TowerBottom2:
                    return "FLIP";
                case LevelNameEnum.Level1BottomBossRoom:
                    return "TETH";
                case LevelNameEnum.Level1TowerTopSecret2:
                    return "GAMS";
                case LevelNameEnum.Level1Populated1:
                    return "PRCY";
                case LevelNameEnum.Level1ThroneRoom1:
                    return "KNGT";
                case LevelNameEnum.Level2Part1:
                    return "CAPS";
                case LevelNameEnum.Level2Part2:
                    return "LOCK";
                case LevelNameEnum.Level2Part3:
                    return "TIDE";
                case LevelNameEnum.Level2Part4:
                    return "HRSH";
                case LevelNameEnum.Level2Part5:
                    return "TRDS";
                case LevelNameEnum.Level2Part6:
                    return "BRII";
                case LevelNameEnum.Level2Secret:
                    return "BROS";
                case LevelNameEnum.Level2ThroneRoom1:
                    return "MEOW";
                case LevelNameEnum.Level2Populated1:
                    return "KNRD";
                case LevelNameEnum.Level3Part1:
                    return "BEAR";
                case LevelNameEnum.Level3Part2:
                    return "WOLF";
                case LevelNameEnum.Level3Part3_1:
                    return "MOSS";
                case LevelNameEnum.Level3Part3_2:
                    return "GRFN";
                case LevelNameEnum.Level3Part4:
                    return "XPRT";
                case LevelNameEnum.Level3Part7:
                    return "TREE";
                case LevelNameEnum.Level3Secret:
                    return "FRTH";
                case LevelNameEnum.Level3ThroneRoom1:
                    return "REEF";
                case LevelNameEnum.Level3Populated1:
                    return "LNCN";
                case LevelNameEnum.Level4Part1:
                    return "SLEP";
                case LevelNameEnum.Level4Part2:
                    return "RSBD";
                case LevelNameEnum.Level4Part3:
                    return "BREH";
                case LevelNameEnum.Level4Part4:
                    return "SWRY";
                case LevelNameEnum.Level4Part5:
                    return "YORK";
                case LevelNameEnum.Level4Part6:
                    return "DUSK";
                case LevelNameEnum.Level4Part7:
                    return "BOSS";
                default:
                    return n;
            }
        }
        /// <summary>
        /// Returns true only for the nine stages named in the condition, and false for every other
        /// stage, NONE included. The set mixes stages that have codes, such as Level1TowerBottom
        /// ("WHAT") and Level4Part2 ("RSBD"), with BossRoom1, which getCode gives no code.
        /// </summary>
        public static bool isEcho(LevelNameEnum stageName)
        {
            bool isEcho;
            if (stageName == LevelNameEnum.Level1TowerBottom || stageName == LevelNameEnum.Level1TowerBottom2 || stageName == LevelNameEnum.BossRoom1 || stageName == LevelNameEnum.Level1BottomBossRoom || stageName == LevelNameEnum.Level2Part4 || stageName == LevelNameEnum.Level4Part2 || stageName == LevelNameEnum.Level4Part4 || stageName == LevelNameEnum.Level4Part5 || stageName == LevelNameEnum.Level4Part6)
            {
                isEcho = true;
            }
            else
            {
                isEcho = false;
            }
            return isEcho;
        }
        /// <summary>
        /// The test is inverted compared with isEcho: the listed stages give false, and any stage
        /// not named gives true. That includes NONE and every Level2, Level3 and Level4 stage. The
        /// listed stages are some of the Level1 stages and PQ1_0 through PQ1_3.
        /// </summary>
        public static bool getCanGrab(LevelNameEnum stageName)
        {
            bool canGrab;
            if (stageName == LevelNameEnum.Level1Update1 || stageName == LevelNameEnum.Level1TowerTop || stageName == LevelNameEnum.Level1Outside || stageName == LevelNameEnum.Level1Tower || stageName == LevelNameEnum.Level1TowerTop || stageName == LevelNameEnum.PQ1_0 || stageName == LevelNameEnum.PQ1_1 || stageName == LevelNameEnum.PQ1_2 || stageName == LevelNameEnum.PQ1_3)
            {
                canGrab = false;
            }
            else
            {
                canGrab = true;
            }
            return canGrab;
        }
    }
}
