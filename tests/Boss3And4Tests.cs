using CurseOfTheCrescentIsleDX;
using CurseOfTheCrescentIsleDX.Common;
using CurseOfTheCrescentIsleDX.Gameplay;
using CurseOfTheCrescentIsleDX.LevelProcessing;
using CurseOfTheCrescentIsleDX.ScreenManagerGroup;
using CurseOfTheCrescentIsleDX.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

/// <summary>
/// The fights of Boss 3 and Boss 4 on their shipped maps, driven through the player's own
/// actions (pick up, throw, ride) from start to the boss's death, and the ending of each mode.
/// The player is moved to where each blow is struck instead of being walked there.
/// </summary>
[Collection("Game")]
public class Boss3And4Tests
{
    private readonly GameFixture game;
    private GameplayScreen screen;
    private Level level;
    private Player player;

    public Boss3And4Tests(GameFixture game)
    {
        this.game = game;
    }

    [Fact]
    public void Boss3LosesALifePerThreeClosedEyesAndShowsTheDoorWhenItDies()
    {
        string output = Play(LevelNameEnum.Level3Part7, GameModeType.StoryMode, PlayerSelection.King, () =>
        {
            Boss3 boss = GameFixture.Field<Boss3>(level, "boss3");
            Func<string> state = () => GameFixture.Field<object>(boss, "bossState", typeof(Boss3)).ToString();
            // Carrying the drill makes it rise out of the water at (8,47), splashing it.
            Carry(level.getFirstInstanceOf(EntityType.DRILL));
            Assert.True(Until(() => Enumerable.Range(8, 4).Any(x => level.getTile(x, 47).CurrentAnimation.Name == "WaterSplashing"), 200));

            // Each round: from the right of the risen body, a drill thrown at each of the first
            // three eyes from the platform at its height (rows 25, 33, 41).
            int[] platformTops = { 25 * 16, 33 * 16, 41 * 16 };
            for (int round = 3; round > 0; round--)
            {
                Assert.True(Until(() => state() == "WaitingForDamage" && player.carryingEnemy != null, 900));
                List<Event> eyes = game.Run(() => level.Events.Where(e => e.Type == EntityType.BOSS3_EYE).ToList());
                for (int i = 0; i < 3; i++)
                {
                    Assert.True(Until(() => player.carryingEnemy != null, 300));
                    Put(boss.Position.X + 58, platformTops[i] - 48);
                    Press(Keys.A);
                    Press(Keys.G);
                    Assert.True(Until(() => eyes[i].CurrentAnimation.Name == "Boss3Eye3", 20));
                }
                Assert.True(Until(() => boss.Life == round - 1, 5));
            }
            Assert.True(Until(() => state() == "Dead", 1400));
            Assert.False(level.hideDoor);
            Assert.True(level.getTile(45, 45).Visible);
        });
        Assert.Contains("Stored achievement ACH_BOSS3", output);
    }

    [Theory]
    [InlineData(GameModeType.StoryMode, PlayerSelection.King, LevelNameEnum.Level4Part7, "Ending", "ACH_KING_MODE")]
    [InlineData(GameModeType.BossRushMode, PlayerSelection.Queen, LevelNameEnum.BossRushLevel4Part7, "BossRush", "ACH_RUSH_MORE")]
    [InlineData(GameModeType.SpeedRunMode, PlayerSelection.Queen, LevelNameEnum.Level4Part7, "SpeedRun", "ACH_SPEED_RUN")]
    public void Boss4GoesThroughTalkArmLegAndSkullAndItsDeathEndsTheMode(GameModeType mode, PlayerSelection selection, LevelNameEnum stage, string cutscene, string achievement)
    {
        int runTime = 0;
        string output = Play(stage, mode, selection, () =>
        {
            Boss4 boss = level.boss4;
            Assert.True(player.Talking);
            Assert.Equal(EntityType.BUFFALO_DEMON, player.TalkingTo.Type);
            Assert.True(Until(() => { screen.HandleInput(Input(Keys.G)); return !player.Talking; }, 3000));
            Assert.Null(level.getFirstInstanceOf(EntityType.BUFFALO_DEMON));
            Assert.True(Until(() => boss.bossState == Boss4.State.ArmLessAttacking, 500));

            // Arm phase: a drill thrown into the armless body at (38,72) from the floor at its
            // right. (The player's box is 8 px right of its position; a drill leaves from the
            // position.)
            Carry(level.getFirstInstanceOf(EntityType.DRILL));
            Put(38 * 16 + 60 - 4, 77 * 16 - 48);
            Press(Keys.A);
            Press(Keys.G);
            Assert.True(Until(() => boss.bossState == Boss4.State.ArmLessTakingDamage, 5));
            Assert.True(Until(() => boss.bossState == Boss4.State.LegLessAttacking1, 300));
            Assert.False(level.getTile(49, 74).Visible);
            Assert.Equal(EntityType.LAST_STAGE_SPIKE, level.getTile(37, 76).Type);

            // Leg phase: each leg is led over the spike at (37,76), the player standing beside it
            // on the side the leg comes from, and left to stamp on it.
            Event lured = null;
            float beside = 0;
            Assert.True(Until(() =>
            {
                Event leg = level.Events.FirstOrDefault(e => e.Type == EntityType.BOSS4_LEG && e.enemyState == EnemyState.Normal);
                if (leg == null)
                    return boss.bossState == Boss4.State.LegLessAttacking2 && level.getFirstInstanceOf(EntityType.BOSS4_LEG) == null;
                if (leg != lured)
                {
                    lured = leg;
                    beside = leg.Position.X < 37 * 16 ? 600 : 568;
                }
                bool waiting = leg.Timers[(int)TimerNameType.WAIT_TIMER_NAME].CurrentMilliseconds > 0;
                PutHere(waiting ? 300 : beside, 77 * 16 - 32);
                return false;
            }, 3000));
            Assert.True(Until(() => level.getFirstInstanceOf(EntityType.DRILL) != null, 5));

            // The head at (55,71): the drill that appears at (36,76), thrown from its left, in the
            // air.
            Carry(level.getFirstInstanceOf(EntityType.DRILL));
            Put(55 * 16 - 25, 71 * 16 - 2);
            Press(Keys.D);
            Press(Keys.G);
            Assert.True(Until(() => boss.bossState == Boss4.State.LegLessTakingDamage, 40));
            Assert.True(Until(() => boss.bossState == Boss4.State.HugeHeadSpewing, 300));

            // Skull at (39,69), first: the player rides the drill it spits out onto its top.
            Park();
            Assert.True(Until(() => level.getFirstInstanceOf(EntityType.DRILL) != null, 500));
            Carry(level.getFirstInstanceOf(EntityType.DRILL));
            Press(Keys.F);
            Assert.Equal(EntityType.DRILL, player.grabbingEnemy.Type);
            Put(40 * 16, 65 * 16);
            Assert.True(Until(() => boss.bossState == Boss4.State.HugeHeadTakingDamage, 60));
            Park();
            Assert.True(Until(() => boss.bossState == Boss4.State.HugeHeadSpewing, 300));
            Assert.Equal(new Vector2(39 * 16, 65 * 16), boss.Position);

            // Then, at (39,65), an ice dude thrown at its left side from its height: it falls and
            // shatters.
            Park();
            Assert.True(Until(() => level.getFirstInstanceOf(EntityType.ICE_DUDE) != null, 500));
            Carry(level.getFirstInstanceOf(EntityType.ICE_DUDE));
            Put(39 * 16 - 26, 65 * 16 + 20);
            Press(Keys.D);
            Press(Keys.G);
            Assert.True(Until(() => boss.bossState == Boss4.State.FallingToShatter, 30));
            Park();
            Assert.True(Until(() => boss.bossState == Boss4.State.Shattering, 200));
            Assert.True(Until(() => boss.bossState == Boss4.State.HugeHeadSpewing, 600));
            Assert.Equal(new Vector2(3 * 16, 71 * 16), boss.Position);

            // Last, at (3,71), an hourglass thrown at it from the floor at its right.
            Assert.True(Until(() => level.getFirstInstanceOf(EntityType.HOURGLASS) != null, 500));
            Carry(level.getFirstInstanceOf(EntityType.HOURGLASS));
            Put(3 * 16 + 60 - 4, 77 * 16 - 48);
            Press(Keys.A);
            Press(Keys.G);
            Assert.True(Until(() =>
            {
                runTime = GameFixture.Field<int>(screen, "speedRunMilliseconds");
                return boss.bossState == Boss4.State.Dying;
            }, 5));
        });

        Assert.Contains("Stored achievement " + achievement, output);
        CutsceneScreen ending = Assert.IsType<CutsceneScreen>(game.Run(() => game.Screens.GetScreens().Last()));
        TimeSpan time = TimeSpan.FromMilliseconds(runTime);
        List<string> pages = Global.cutsceneDictionary[cutscene].Where((entry, i) => i % 3 == 2)
            .Select(text => text.Replace(@"\n", "\n").Replace("--TIME--", string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D3}", time.Hours, time.Minutes, time.Seconds, time.Milliseconds))).ToList();
        // For the boss rush and the speed run, the text holds the time of the run.
        Assert.Equal(pages, GameFixture.Field<List<string>>(ending, "dialogueList"));

        game.Run(() => ending.HandleInput(Input(Keys.Enter)));
        game.Frames(2);
        Assert.Contains(game.Run(() => game.Screens.GetScreens()), s => s is PressStartScreen);
    }

    [Fact]
    public void ADrillThatLandsOnBoss4sHeadInTheSecondLegPhaseStartsItsDamage()
    {
        Play(LevelNameEnum.BossRushLevel4Part7, GameModeType.BossRushMode, PlayerSelection.King, () =>
        {
            Boss4 boss = level.boss4;
            game.Run(() =>
            {
                boss.bossState = Boss4.State.LegLessAttacking2;
                boss.hitTop(level.spawnEvent(boss.Position, EntityType.DRILL));
            });
            Assert.Equal(Boss4.State.LegLessTakingDamage, boss.bossState);
            Assert.Null(level.getFirstInstanceOf(EntityType.DRILL));
            Assert.True(Until(() => boss.bossState == Boss4.State.HugeHeadSpewing, 300));
        });
    }

    /// <summary>
    /// Starts the stage with the sound off (the test runs faster than the sounds end) and runs the
    /// fight, returning what the game printed meanwhile.
    /// </summary>
    private string Play(LevelNameEnum stage, GameModeType mode, PlayerSelection selection, Action fight)
    {
        Global.soundOff = true;
        try
        {
            return GameFixture.ConsoleDuring(() =>
            {
                level = game.Start(stage, mode, selection);
                screen = game.Top<GameplayScreen>();
                player = level.Player;
                fight();
                Until(() => false, 3);
            });
        }
        finally
        {
            Global.soundOff = false;
        }
    }

    /// <summary>
    /// Updates the screens frame by frame (16 ms each) until done holds, then updates and draws
    /// one more.
    /// </summary>
    private bool Until(Func<bool> done, int frames)
    {
        bool result = game.Run(() =>
        {
            for (int i = 0; i < frames; i++)
            {
                if (done())
                    return true;
                game.Screens.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)));
            }
            return done();
        });
        game.Frames(1);
        return result;
    }

    private void Put(float x, float y)
    {
        game.Run(() => PutHere(x, y));
    }

    private void PutHere(float x, float y)
    {
        player.Position = new Vector2(x, y);
        player.DesiredPosition = player.Position;
    }

    /// <summary>
    /// Stands the player on the ledge of the demon, out of reach of the skull's shots.
    /// </summary>
    private void Park()
    {
        Put(120, 47 * 16 - 32);
    }

    /// <summary>
    /// The player catches the object, as a thrown one is caught coming back.
    /// </summary>
    private void Carry(Event thing)
    {
        Assert.True(Until(() =>
        {
            player.catchEnemy(thing);
            return player.carryingEnemy == thing;
        }, 30));
    }

    private void Press(Keys key)
    {
        game.Run(() => screen.HandleInput(Input(key)));
    }

    private static InputState Input(Keys key)
    {
        InputState input = new InputState();
        input.CurrentKeyboardStates[0] = new KeyboardState(key);
        return input;
    }
}
